/*
 * Builds a route timeline of Start, Parking, Moving and End entries, plus a summary, from a list
 * of tracker samples. MakeHistoryData derives the timeline locally from sample speeds.
 * MakeHistoryDataV1 and MakeSummaryV1 instead take server-computed stops, drives and totals from a
 * HistoryResponse. GetHistorySummary computes totals from Histories without touching Summary. Both
 * timeline builders replace HistoryDetails wholesale, read the first and last entries of Histories
 * for Start and End, and convert times with Helper.ConvertTimeZoneToDeviceTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteRel.Services;

namespace DorteRel.Models
{
    public enum RouteType
    {
        Start = 0,
        Moving = 1,
        Parking = 2,
        End = 3,
        Events = 4
    }
    public class HistoryModel
    {
        public String ObjectName { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public List<GPSObjectInfo> Histories { get; set; }

        public List<HistoryData> HistoryDetails { get; set; }
        public HistorySummary Summary { get; set; }

        /// <summary>
        /// HistoryDetails and Summary start non-null, but Histories stays null until assigned.
        /// MakeHistoryData tolerates a null Histories; MakeHistoryDataV1 and GetHistorySummary do
        /// not.
        /// </summary>
        public HistoryModel()
        {
            HistoryDetails = new List<HistoryData>();
            Summary = new HistorySummary();
        }

        /// <summary>
        /// Splits Histories into alternating runs of zero and non-zero speed, then turns them into
        /// Start, Parking/Moving and End entries.
        /// </summary>
        public void MakeHistoryData()
        {
            // Returning early leaves any earlier HistoryDetails in place.
            if (Histories == null || Histories.Count == 0) return;

            // Despite its name, this list holds every run, stopped and moving alike, in time
            // order.
            List<List<GPSObjectInfo>> parkingList = new List<List<GPSObjectInfo>>();
            List<GPSObjectInfo> movingLine = null;
            List<GPSObjectInfo> stopping ;

            stopping = null;

            // Each run closes when speed switches to or from zero; the final run closes where the
            // history ends.
            foreach (var item in Histories)
            {
                // The comparison is exact, so any non-zero speed, however small, counts as moving.
                if(item.speed == 0)
                {
                    if(stopping == null)
                    {
                        if(movingLine != null)
                        {
                            parkingList.Add(movingLine);
                            movingLine = null;
                        }

                        stopping = new List<GPSObjectInfo>();
                    }
                    stopping.Add(item);
                }
                else
                {
                    if(movingLine == null)
                    {
                        if (stopping != null)
                        {
                            parkingList.Add(stopping);
                            stopping = null;
                        }

                        movingLine = new List<GPSObjectInfo>();
                    }

                    movingLine.Add(item);
                }
            }
            // Histories is non-empty here, so exactly one of the two runs is still open. For
            // example, speeds 0,0,5,7,0 give the runs [0,0], [5,7] and [0].
            parkingList.Add(movingLine ?? stopping);

            List<HistoryData> details = new List<HistoryData>();

            // The Start entry reuses the first sample, with From equal to To.
            var startTime = Helper.ConvertTimeZoneToDeviceTime(Histories[0].dt_tracker);
            details.Add(new HistoryData()
            {
                Route = RouteType.Start,
                From = startTime,
                To = startTime,
                Data = new List<GPSObjectInfo>() { Histories[0] }
            });

            bool lastMoving = false;
            foreach (var p in parkingList)
            {
                // A run with no moving sample is a stopped run.
                var moving = p.Find(s => s.speed != 0);
                // The span is measured on raw tracker times, before conversion to device time. A
                // single-sample run has a span of 0.
                var span = p.Last().dt_tracker - p.First().dt_tracker;
                // A stopped run lasting 60 seconds or less does not become Parking. It falls
                // through and is treated like a moving run.
                if (moving == null && span.TotalSeconds > 60)
                {
                    details.Add(new HistoryData()
                    {
                        Route = RouteType.Parking,
                        From = Helper.ConvertTimeZoneToDeviceTime(p.First().dt_tracker),
                        To = Helper.ConvertTimeZoneToDeviceTime(p.Last().dt_tracker),
                        Data = p
                    });
                    lastMoving = false;
                }
                else if (!lastMoving)
                {
                    details.Add(new HistoryData()
                    {
                        Route = RouteType.Moving,
                        From = Helper.ConvertTimeZoneToDeviceTime(p.First().dt_tracker),
                        To = Helper.ConvertTimeZoneToDeviceTime(p.Last().dt_tracker),
                        Data = p
                    });
                    lastMoving = true;
                }
                else
                {
                    // This appends into the list object of the run that opened the Moving entry,
                    // because that entry's Data references it.
                    details.Last().Data.AddRange(p);
                    details.Last().To = Helper.ConvertTimeZoneToDeviceTime(p.Last().dt_tracker);
                }
            }

            // The End entry repeats the last sample, which is also the last sample of the final
            // run.
            var last = Histories.Last();
            details.Add(new HistoryData()
            {
                Route = RouteType.End,
                From = Helper.ConvertTimeZoneToDeviceTime(last.dt_tracker),
                To = Helper.ConvertTimeZoneToDeviceTime(last.dt_tracker),
                Data = new List<GPSObjectInfo>() { last }
            });

            HistoryDetails = details;
        }

        /// <summary>
        /// Builds entries from server-computed stops and drives; start and end still come from
        /// Histories, which must be filled first.
        /// </summary>
        public void MakeHistoryDataV1(HistoryResponse response)
        {
            // Only routes is checked. The loops below iterate stops and drives without a null
            // check, so the response must carry both lists.
            if (response.routes == null || response.routes.Count == 0) return;

            List<HistoryData> details = new List<HistoryData>();

            var start = Histories[0];
            details.Add(new HistoryData
            {
                Route = RouteType.Start,
                From = Helper.ConvertTimeZoneToDeviceTime( start.dt_tracker),
                Duration = "",
                To = Helper.ConvertTimeZoneToDeviceTime( start.dt_tracker),
                Lat = start.lat,
                Lng = start.lng,
                Data = new List<GPSObjectInfo>() { Histories[0] }
            });

            // Stop and drive times get the same device-time conversion as start and end.
            foreach (HistoryStop stop in response.stops)
            {
                // Parking entries from the server carry a position and a duration but no Data
                // samples.
                details.Add(new HistoryData
                {
                    Route = RouteType.Parking,
                    From = Helper.ConvertTimeZoneToDeviceTime(stop.dt_start),
                    To = Helper.ConvertTimeZoneToDeviceTime(stop.dt_end),
                    Duration = stop.duration,
                    Lat = stop.lat,
                    Lng = stop.lng,
                });
            }

            foreach (HistoryDrive drive in response.drives)
            {
                // Drive entries have no position, so Lat and Lng are 0 and Data stays null.
                details.Add(new HistoryData
                {
                    Route = RouteType.Moving,
                    From = Helper.ConvertTimeZoneToDeviceTime(drive.dt_start),
                    To = Helper.ConvertTimeZoneToDeviceTime(drive.dt_end),
                    Duration = drive.duration,
                    Lat = 0,
                    Lng = 0,
                });
            }

            var end = Histories.Last();
            details.Add(new HistoryData()
            {
                Route = RouteType.End,
                From = Helper.ConvertTimeZoneToDeviceTime( end.dt_tracker),
                Duration = "",
                To = Helper.ConvertTimeZoneToDeviceTime( end.dt_tracker),
                Lat = end.lat,
                Lng = end.lng,
                Data = new List<GPSObjectInfo>() { end }
            });


            // OrderBy is stable, so entries with equal From keep their insertion order. A stop
            // starting at the same time as Start is therefore listed after Start.
            HistoryDetails = details.OrderBy(s => s.From).ToList();
        }


        /// <summary>
        /// Copies the server totals as given. MoveDuration takes the numeric drives_duration_time,
        /// not the drives_duration text.
        /// </summary>
        public void MakeSummaryV1(HistoryResponse response)
        {
            Summary.TopSpeed = response.top_speed;
            Summary.AverageSpeed = response.avg_speed;
            Summary.MoveDuration = response.drives_duration_time;
            Summary.StopDuration = response.stops_duration;
            Summary.RouteLength = response.route_length;
        }

        public HistorySummary GetHistorySummary()
        {
            // The result is built fresh and returned; the Summary property is not changed.
            HistorySummary summary = new HistorySummary();

            // Max throws on an empty Histories.
            summary.TopSpeed = Histories.Max(s => s.speed);

            // Each interval between consecutive samples is credited by the speed of its earlier
            // sample. For example, a sample at speed 0 followed by one 30 s later adds 30 to
            // StopDuration. Distance is added either way. With a single sample the loop does not
            // run, and everything except TopSpeed stays 0.
            for (int id = 0; id < Histories.Count - 1; id++)
            {
                var current = Histories[id];
                var next = Histories[id + 1];
                var distance = Helper.GetDistanceFromPosition(current.lat, current.lng, next.lat, next.lng);
                var time = (next.dt_tracker - current.dt_tracker).TotalSeconds;
                if (current.speed == 0)
                    summary.StopDuration += time;
                else
                    summary.MoveDuration += time;

                summary.RouteLength += distance;
            }
            // Seconds are converted to hours, so 30 km over 1800 s moving gives 60 per hour; with
            // no move time the average is 0.
            summary.AverageSpeed = summary.MoveDuration > 0 ? summary.RouteLength / (summary.MoveDuration / 3600) : 0;

            return summary;
        }
    }

    /// <summary>
    /// Lat, Lng and Duration are filled only by MakeHistoryDataV1, where Start and End get an empty
    /// Duration. Data holds the entry's samples where it is set.
    /// </summary>
    public class HistoryData
    {
        public RouteType Route { get; set; }
        public String Duration { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public List<GPSObjectInfo> Data { get; set; }
    }

    /// <summary>
    /// When built by GetHistorySummary, StopDuration and MoveDuration are in seconds.
    /// </summary>
    public class HistorySummary
    {
        public double RouteLength { get; set; }
        public double StopDuration { get; set; }
        public double MoveDuration { get; set; }
        public double TopSpeed { get; set; }
        public double AverageSpeed { get; set; }
    }

    public class HistoryResponse
    {
        /// <summary>
        /// MakeHistoryDataV1 checks routes only for emptiness and takes its samples from Histories
        /// instead.
        /// </summary>
        public List<GPSObjectInfo> routes { get; set; }
        public List<HistoryStop> stops { get; set; }
        public List<HistoryDrive> drives { get; set; }

        public double drives_duration_time { get; set; }
        public String drives_duration { get; set; }
        public double route_length { get; set; }
        public double top_speed { get; set; }
        public double avg_speed { get; set; }
        public double stops_duration { get; set; }
    }

    public class HistoryStop
    {
        public int start_id { get; set; }
        public int end_id { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
        public double altitude { get; set; }
        public double angle { get; set; }
        public DateTime dt_start { get; set; }
        public DateTime dt_end { get; set; }
        public String duration { get; set; }
        public double engine_idle { get; set; }
        /// <summary>
        /// The @ prefix escapes the C# keyword, so the property is named params.
        /// </summary>
        public GPSParam @params { get; set; }
    }

    public class HistoryDrive
    {
        public int id_start_s { get; set; }
        public int id_start { get; set; }
        public int id_end { get; set; }
        public DateTime dt_start_s { get; set; }
        public DateTime dt_start { get; set; }
        public DateTime dt_end { get; set; }
        public String duration { get; set; }
        public double route_length { get; set; }
        public double top_speed { get; set; }
        public double avg_speed { get; set; }
        public double fuel_consumption { get; set; }
    }
    
}

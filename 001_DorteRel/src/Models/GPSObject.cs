/*
 * Models a tracked device and its latest data for binding. The display properties Connection,
 * ConnectionStatus, LastUpdate, Battery, BatteryColor, BatteryImg and Speed raise PropertyChanged
 * only when the new value differs from the current one. The UI-only ones are marked JsonIgnore and
 * stay out of JSON. GPSObjectInfo holds one position sample whose param text is itself JSON, which
 * PreProcess and GetParam decode into GPSParam.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace DorteRel.Models
{
    public class GPSObject : INotifyPropertyChanged
    {

        public string Imei { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// This is the backing field for ConnectionStatus, declared apart from its property.
        /// </summary>
        private ImageSource connectionStatus;
        /// <summary>
        /// Profile is an ImageSource, so it is excluded from JSON like the other image and layout
        /// values.
        /// </summary>
        [JsonIgnore]
        public ImageSource Profile { get; set; }

        public string dt_server { get; set; }
        public string Status { get; set; }
        public string StatusString { get; set; }
        public string Protocol { get; set; }

        /// <summary>
        /// This private auto-property is the backing store for Connection. Connection has no
        /// JsonIgnore, so the public value is serialized.
        /// </summary>
        string connection { get; set; }
        public string Connection
        {
            get
            {
                return connection;
            }
            set
            {
                // Strings are compared by value, so assigning the same text again raises no event.
                if (connection != value)
                {
                    connection = value;
                    OnPropertyChanged("Connection");
                }
            }
        }
        [JsonIgnore]
        public ImageSource ConnectionStatus
        {
            get
            {
                return connectionStatus;
            }
            set
            {
                if (connectionStatus != value)
                {
                    connectionStatus = value;
                    OnPropertyChanged("ConnectionStatus");
                }
            }
        }

        /// <summary>
        /// Newtonsoft skips private fields by default. LastUpdate has no JsonIgnore, so its public
        /// value is still serialized and deserialized.
        /// </summary>
        [JsonIgnore]
        private string lastUpdate;
        public string LastUpdate
        {
            get
            {
                return lastUpdate;
            }
            set
            {
                if (lastUpdate != value)
                {
                    lastUpdate = value;
                    OnPropertyChanged("LastUpdate");
                }
            }
        }

        [JsonIgnore]
        private string battery;
        [JsonIgnore]
        public string Battery
        {
            get
            {
                return battery;
            }
            set
            {
                if (battery != value)
                {
                    battery = value;
                    OnPropertyChanged("Battery");
                }
            }
        }

        [JsonIgnore]
        private Xamarin.Forms.Color batteryColor;
        [JsonIgnore]
        public Xamarin.Forms.Color BatteryColor
        {
            get
            {
                return this.batteryColor;
            }
            set
            {
                // Color is a struct compared by its components, so setting an equal color does not
                // notify.
                if (this.batteryColor != value)
                {
                    this.batteryColor = value;
                    this.OnPropertyChanged("BatteryColor");
                }
            }
        }

        [JsonIgnore]
        private Thickness batteryImg;
        [JsonIgnore]
        public Thickness BatteryImg
        {
            get
            {
                return this.batteryImg;
            }
            set
            {
                // Thickness is a struct compared by value, so an equal value raises no event.
                if (this.batteryImg != value)
                {
                    this.batteryImg = value;
                    this.OnPropertyChanged("BatteryImg");
                }
            }
        }

        [JsonIgnore]
        private string speed;
        [JsonIgnore]
        public string Speed
        {
            get
            {
                return speed;
            }
            set
            {
                if (speed != value)
                {
                    speed = value;
                    OnPropertyChanged("Speed");
                }
            }
        }
        /// <summary>
        /// This nested sample is deserialized with the object and is not part of change
        /// notification.
        /// </summary>
        public GPSObjectInfo Data { get; set; }
        public double Odometer { get; set; }
        public double EngineHour { get; set; }
        public int LocValid { get; set; }
        public bool Auth { get; set; }
        public string Device { get; set; }
        public string Model { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name when none is passed. The setters above pass their
        /// names explicitly. With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The event is raised without storing anything. The caller is expected to assign the
        /// returned value itself.
        /// </summary>
        protected string SetPropertyValueAndNotify(string value, [CallerMemberName]
         string propertyName = null)
        {
            // Unlike OnPropertyChanged, this calls Invoke without a null check, so it requires at
            // least one subscriber to PropertyChanged.
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return value;
        }
    }

    /// <summary>
    /// One tracker sample. HistoryModel treats a speed of exactly 0 as stopped and uses dt_tracker
    /// for all its timing.
    /// </summary>
    public class GPSObjectInfo
    {
        public DateTime dt_server { get; set; }
        public DateTime dt_tracker { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
        public double angle { get; set; }
        public double altitude { get; set; }
        public double speed { get; set; }
        public string param { get; set; }
        public double battery { get; set; }
        public String address { get; set; }

        /// <summary>
        /// Decodes param and copies batp into battery. For example, param {"batp":"85"} sets
        /// battery to 85. A null or malformed param, a missing batp, or non-numeric text is
        /// swallowed, and battery keeps its previous value.
        /// </summary>
        public void PreProcess()
        {
            try
            {
                GPSParam pObject = JsonConvert.DeserializeObject<GPSParam>(param);
                battery = Double.Parse(pObject.batp);
            }
            catch { }
        }

        /// <summary>
        /// Returns null instead of throwing when param cannot be deserialized.
        /// </summary>
        public GPSParam GetParam()
        {
            try
            {
                return JsonConvert.DeserializeObject<GPSParam>(param);
            }
            catch
            {
                return null;
            }
        }
    }

    public class GPSParam
    {
        /// <summary>
        /// The values are kept as the strings found in the param JSON. Only batp is converted to a
        /// number, by PreProcess.
        /// </summary>
        public String batp { get; set; }
        public String batv { get; set; }
        public String acc { get; set; }
        public String gsmlev { get; set; }
        public String gpslev { get; set; }
    }
}

/*
 * Wraps HTTP calls to the app's servers. Each method builds a fresh RestClient and request, awaits
 * it, and turns the outcome into a simple value. Calls to Constants.MAIN_SERVER_URL carry the API
 * key header. User-scoped calls first await Helper.CheckAppUser, then send to that user's Host
 * with a bearer token. No exception leaves these methods: string methods return "OK" or a message,
 * bool methods return false, and list methods return an empty list or null depending on the
 * method. Some results are also kept in Application.Current.Properties or in Helper's static lists
 * for other code to read.
 */
using DorteRel.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorteRel.Services
{
    public class WebService
    {
        /// <summary>
        /// Posts the credentials as the JSON object { username, password }. On success the raw
        /// response body is stored under the "User" key of Application.Current.Properties and
        /// persisted before "OK" is returned; any other result is a message for the caller to show.
        /// </summary>
        public async Task<string> Login(string username, string password)
        {
            try
            {
                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/login", Method.Post);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);

                request.AddJsonBody(new
                {
                    username,
                    password
                });
                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    // Either branch leaves exactly one "User" entry. A second login replaces the
                    // earlier body, whereas Add on an existing key would throw and fall into the
                    // catch.
                    if (Application.Current.Properties.ContainsKey("User"))
                    {
                        Application.Current.Properties["User"] = response.Content;
                    }
                    else
                    {
                        Application.Current.Properties.Add("User", response.Content);
                    }
                    // Writes the properties to storage; without it the new entry exists only in
                    // the in-memory dictionary.
                    await Application.Current.SavePropertiesAsync();

                    return "OK";
                }
                else
                {
                    // RestSharp reports StatusCode 0 when no HTTP response arrived at all, such as
                    // on a failed connection or timeout, so there is no error body to parse.
                    if (response.StatusCode == 0)
                    {
                        return "Server does not response. Please try later.";
                    }

                    // An HTTP error is expected to carry a JSON body with a Message field. An
                    // empty body deserializes to null and the Message access throws; non-JSON text
                    // throws while parsing. Both cases land in the catch and yield the generic
                    // text.
                    var error = JsonConvert.DeserializeObject<GeneralError>(response.Content);
                    return error.Message;
                }
            }
            catch
            {
                // Any exception, including a malformed error body, is reduced to this fixed
                // message and its details are dropped.
                return "There was an error to process the request. Please try again later";
            }
        }

        /// <summary>
        /// Sends the whole RegisterUserModel as the JSON body and uses the same "OK" or message
        /// convention as Login. Unlike Login, nothing is stored on success.
        /// </summary>
        public async Task<string> Register(RegisterUserModel model)
        {
            try
            {
                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/register", Method.Post);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);

                request.AddJsonBody(model);

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {                    

                    return "OK";
                }
                else
                {
                    if (response.StatusCode == 0)
                    {
                        return "Server does not response. Please try later.";
                    }

                    var error = JsonConvert.DeserializeObject<GeneralError>(response.Content);
                    return error.Message;
                }
            }
            catch
            {
                return "There was an error to process the request. Please try again later";
            }
        }

        public async Task<string> ForgotPassword(string email)
        {
            try
            {
                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/forgot_password?email={Uri.EscapeDataString(email ?? string.Empty)}", Method.Post);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);
                
                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {

                    return "OK";
                }
                else
                {
                    if (response.StatusCode == 0)
                    {
                        return "Server does not response. Please try later.";
                    }

                    var error = JsonConvert.DeserializeObject<GeneralError>(response.Content);
                    return error.Message;
                }
            }
            catch
            {
                return "There was an error to process the request. Please try again later";
            }
        }

        /// <summary>
        /// Fetches the settings of the user that Helper.CheckAppUser returns, from that user's own
        /// host. On success it stores the raw body under "Settings", persists it and returns true.
        /// Any failure returns false and leaves the stored settings as they were.
        /// </summary>
        public async Task<bool> GetUserSetting()
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/settings/{user.UserId}", Method.Get);
                // The bearer header is set on a client created anew for this call, so it goes with
                // this one request only.
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    // Parsing happens before anything is stored. A body that is not valid JSON
                    // throws here, nothing is saved, and the method returns false.
                    var setting = JsonConvert.DeserializeObject<UserSetting>(response.Content);

                    // The indexer adds the key if it is missing or replaces it if present, so no
                    // ContainsKey check is needed.
                    Application.Current.Properties["Settings"] = response.Content;
                    await Application.Current.SavePropertiesAsync();

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Posts the model to the same settings path GetUserSetting reads. After a successful
        /// response, the local "Settings" copy is the model as sent, serialized here, not anything
        /// the server returned.
        /// </summary>
        public async Task<bool> UpdateUserSetting(UserSetting model)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/settings/{user.UserId}", Method.Post);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");
                request.AddJsonBody(model);

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    Application.Current.Properties["Settings"] = JsonConvert.SerializeObject(model);
                    await Application.Current.SavePropertiesAsync();
                   
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Uses the main server and API key rather than a user host. On success the list replaces
        /// Helper.myAds and that same instance is returned. On failure an empty list is returned
        /// and Helper.myAds keeps its previous value.
        /// </summary>
        public async Task<List<AdvertisementModel>> GetAdvertisements()
        {
            try
            {
                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/advertisements", Method.Get);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    Helper.myAds = JsonConvert.DeserializeObject<List<AdvertisementModel>>(response.Content);

                    return Helper.myAds;
                }
            }
            catch
            {
            }

            return new List<AdvertisementModel>();
        }

        /// <summary>
        /// Returns broadcasts with the highest Id first; ids 3, 7, 5 come back as 7, 5, 3. Any
        /// failure gives an empty list.
        /// </summary>
        public async Task<List<Broadcast>> GetBroadcasts()
        {
            try
            {                
                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/broadcasts", Method.Get);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    // A body of JSON null deserializes to null. OrderByDescending then throws, and
                    // the catch turns that into the empty list.
                    var all = JsonConvert.DeserializeObject<List<Broadcast>>(response.Content);
                    return all.OrderByDescending(s => s.Id).ToList();
                }
            }
            catch
            {

            }

            return new List<Broadcast>();
        }

        /// <summary>
        /// Fetches timezones from the main server on every call; the result is not cached here.
        /// </summary>
        public async Task<List<TimezoneResponse>> GetTimezones()
        {
            try
            {
                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/timezones", Method.Get);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    return JsonConvert.DeserializeObject<List<TimezoneResponse>>(response.Content);
                }
            }
            catch
            {

            }

            return new List<TimezoneResponse>();
        }

        /// <summary>
        /// Loads the user's objects and runs PreProcess on each non-null Data before callers see
        /// them; objects without Data pass through unchanged. Unlike most list methods here,
        /// failure returns null rather than an empty list, so callers must check for null.
        /// </summary>
        public async Task<List<GPSObject>> GetObjects()
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/objects/{user.UserId}", Method.Get);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var objects = JsonConvert.DeserializeObject<List<GPSObject>>(response.Content);
                    // If the body deserializes to null, this loop throws and the catch makes the
                    // method return null.
                    foreach (var o in objects)
                    {
                        if (o.Data != null)
                        {
                            o.Data.PreProcess();
                        }
                    }

                    return objects;
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Returns the user's events, or an empty list on any failure. An empty result therefore
        /// does not separate a failed request from a user with no events.
        /// </summary>
        public async Task<List<Event>> GetEvents()
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/events/{user.UserId}", Method.Get);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    return JsonConvert.DeserializeObject<List<Event>>(response.Content);
                }
            }
            catch
            {

            }

            return new List<Event>();
        }

        /// <summary>
        /// Posts the user id, imei and the from/to range, passing the bounds as DateTime values and
        /// leaving their text form to the request's JSON serializer. Failure yields an empty list.
        /// </summary>
        public async Task<List<GPSObjectInfo>> GetHistory(string imei, DateTime from, DateTime to)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/history", Method.Post);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");
                request.AddJsonBody(new
                {
                    userid = user.UserId,
                    imei,
                    from,
                    to
                });

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    return JsonConvert.DeserializeObject<List<GPSObjectInfo>>(response.Content);
                }
            }
            catch
            {
            }

            return new List<GPSObjectInfo>();
        }

        /// <summary>
        /// Same query as GetHistory but against history_v1. Here the bounds are formatted as date
        /// and time to the second, with no offset or fraction, and the whole response is one
        /// HistoryResponse. Failure yields null.
        /// </summary>
        public async Task<HistoryResponse> GetHistoryV1(string imei, DateTime from, DateTime to)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/history_v1", Method.Post);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");
                request.AddJsonBody(new
                {
                    userid = user.UserId,
                    imei,
                    from = from.ToString("yyyy-MM-ddTHH:mm:ss"),
                    to = to.ToString("yyyy-MM-ddTHH:mm:ss"),
                });

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    return JsonConvert.DeserializeObject<HistoryResponse>(response.Content);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Posts the new object's name, imei and model together with the user's id. It follows
        /// Login's "OK" or message convention, but its catch text ends with "try again." rather
        /// than "try again later".
        /// </summary>
        public async Task<string> CreateObject(string name, string imei, string model)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/object", Method.Post);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");
                request.AddJsonBody(new
                {
                    UserId = user.UserId,
                    Name = name,
                    Imei = imei,
                    Model = model
                });

                // Execute is the synchronous call, so this request blocks the calling thread until
                // it finishes; only the user lookup above is awaited.
                var response = client.Execute(request);
                if (response.IsSuccessful)
                {

                    return "OK";
                }
                else
                {
                    if (response.StatusCode == 0)
                    {
                        return "Server does not response. Please try later.";
                    }

                    var error = JsonConvert.DeserializeObject<GeneralError>(response.Content);
                    return error.Message;
                }
            }
            catch
            {
                return "There was an error to process the request. Please try again.";
            }
        }

        /// <summary>
        /// Deletes by the imei in the path, without sending the user id, and reports only whether
        /// the server answered with a success status.
        /// </summary>
        public async Task<bool> DeleteObject(string imei)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/objects/{imei}", Method.Delete);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");

                var response = client.Execute(request);
                return response.IsSuccessful;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns null on failure, as GetObjects does, so an empty list means the server itself
        /// returned no zones.
        /// </summary>
        public async Task<List<Zone>> GetZones()
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/zones/{user.UserId}", Method.Get);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    return JsonConvert.DeserializeObject<List<Zone>>(response.Content);
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Command definitions come from the main server with the API key, not from the user's
        /// host. The user lookup still runs first; if it throws, the method returns an empty list
        /// without sending anything. A successful result replaces Helper.myCommands.
        /// </summary>
        public async Task<List<GPSCommand>> GetCommands()
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/command", Method.Get);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var commands = JsonConvert.DeserializeObject<List<GPSCommand>>(response.Content);

                    Helper.myCommands = commands;
                    return Helper.myCommands;
                }
            }
            catch
            {
            }

            return new List<GPSCommand>();
        }

        /// <summary>
        /// Fetches the command info for one imei from the main server and returns null on any
        /// failure.
        /// </summary>
        public async Task<ObjectCommandInfo> GetCommand(string Imei)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/command/object/{Imei}", Method.Get);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);

                var response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    return JsonConvert.DeserializeObject<ObjectCommandInfo>(response.Content);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Posts the command for one object and returns only the success flag. The anonymous type
        /// takes its member names from the expressions, so the body fields are UserId, Imei,
        /// Command and Model. The user id is the only value taken from the user lookup here.
        /// </summary>
        public async Task<bool> SubmitCommand(string Imei, string Model, string Command)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(Constants.MAIN_SERVER_URL);
                var request = new RestRequest($"api/v2/command/object", Method.Post);
                request.AddHeader("DALNOVIK-SERVER-API-KEY", Constants.SERVER_API_KEY);
                request.AddJsonBody(new
                {
                    user.UserId,
                    Imei,
                    Command,
                    Model
                });

                var response = await client.ExecuteAsync(request);
                return response.IsSuccessful;
            }
            catch
            {
            }

            return false;
        }
        
        /// <summary>
        /// Vertices is sent as the caller's string unchanged; this method neither parses nor checks
        /// it. Returns true only on a success status.
        /// </summary>
        public async Task<bool> CreateZone(string zoneName, string zoneType, string vertices)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/zone", Method.Post);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");
                request.AddJsonBody(new
                {
                    UserId = user.UserId,
                    ZoneName = zoneName,
                    ZoneType = zoneType,
                    Vertices = vertices
                });

                var response = await client.ExecuteAsync(request);
                return response.IsSuccessful;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Deletes the zone by its numeric id in the path. Like DeleteObject it uses the
        /// synchronous Execute and reports only success.
        /// </summary>
        public async Task<bool> DeleteZone(int zoneId)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/zone/{zoneId}", Method.Delete);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");

                var response = client.Execute(request);
                return response.IsSuccessful;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Requests the images for the given paths and merges the result into Helper.myImages by
        /// Path, so repeated calls update entries instead of adding duplicates. Returns true once
        /// the merge finishes. If an exception stops the loop partway, entries merged before it
        /// stay in the list and the method returns false.
        /// </summary>
        public async Task<bool> LoadImages(List<string> paths)
        {
            try
            {
                var user = await Helper.CheckAppUser();

                var client = new RestClient(user.Host);
                var request = new RestRequest($"api/v2/images", Method.Post);
                client.AddDefaultHeader("Authorization", $"Bearer {user.Token}");

                request.AddJsonBody(new
                {
                    paths
                });

                var response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var images = JsonConvert.DeserializeObject<List<ImageResource>>(response.Content);

                    foreach (var img in images)
                    {
                        // Paths match by exact string equality. If the response repeats a path,
                        // the second copy finds the entry added for the first and updates it.
                        var existItem = Helper.myImages.FirstOrDefault(s => s.Path == img.Path);
                        if (existItem == null)
                        {
                            // New entries get their display image built from ImageContent before
                            // being added, so entries added here always have Image set.
                            img.Image = Helper.GetImageSource(img.ImageContent);
                            Helper.myImages.Add(img);
                        }
                        else
                        {
                            // An existing entry takes the new content and the image built from it.
                            existItem.Image = Helper.GetImageSource(img.ImageContent);
                            existItem.ImageContent = img.ImageContent;
                        }
                    }

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
    }
}

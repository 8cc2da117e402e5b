// The phone stand-in's storage of Application.Properties: a JSON file in its data folder, each
// value kept with its type, so a value comes back as the type it was stored as.
using System.Globalization;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace DorteRel.Device
{
    sealed class PropertyStore : IDeserializer
    {
        readonly string file;

        public PropertyStore(string file) => this.file = file;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(file))
            {
                var stored = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(file));
                foreach (var (key, value) in stored)
                {
                    properties[key] = Convert.ChangeType(value[1], Type.GetType(value[0]), CultureInfo.InvariantCulture);
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var stored = properties.Where(p => p.Value != null).ToDictionary(
                p => p.Key, p => new[] { p.Value.GetType().FullName, Convert.ToString(p.Value, CultureInfo.InvariantCulture) });
            File.WriteAllText(file, JsonConvert.SerializeObject(stored, Formatting.Indented));
            return Task.CompletedTask;
        }
    }
}

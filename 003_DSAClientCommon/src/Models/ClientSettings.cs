using DSAClientCommon.Config;
using System.Collections.Generic;
using System.Text.Json;

namespace DSAClientCommon.Models
{
    public class ClientSettings
    {
        public List<ClientSetting>? Settings { get; set; }

        /// <summary>
        /// Deserializes json into object
        /// </summary>
        /// <param name="json">string received back from rest call</param>
        /// <returns>Populated object</returns>
        public static ClientSettings FromJson(string json)
        {
            ClientSettings clientSettings = new ClientSettings();
            if (json != null)
            {
                clientSettings.Settings = JsonSerializer.Deserialize<List<ClientSetting>>(json, RestConfig.JsonSerializerOptions) ?? default;
            }
            return clientSettings;
        }
    }
}

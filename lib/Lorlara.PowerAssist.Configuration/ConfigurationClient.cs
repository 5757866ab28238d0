using System.Text.Json;
using System.Text.Json.Serialization;
using Lorlara.PowerAssist.Configuration.Data;

namespace Lorlara.PowerAssist.Configuration;

/// <summary>
/// The stored PowerAssist configuration: one JSON file in the program's base directory, read when
/// the client is made (defaults when there is none) and written by <see cref="Save"/>.
/// </summary>
public class ConfigurationClient
{
    public const string ConfigurationFileName = "powerassist.config.json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string ConfigurationFilePath => Path.Combine(AppContext.BaseDirectory, ConfigurationFileName);

    /// <param name="createIfMissing">When true and no file exists yet, the defaults are saved at once.</param>
    public ConfigurationClient(bool createIfMissing)
    {
        if (File.Exists(ConfigurationFilePath))
        {
            Configuration = JsonSerializer.Deserialize<PowerAssistConfiguration>(File.ReadAllText(ConfigurationFilePath), JsonOptions) ?? new();
        }
        else
        {
            Configuration = new PowerAssistConfiguration();
            if (createIfMissing)
            {
                Save();
            }
        }
    }

    public PowerAssistConfiguration Configuration { get; }

    public void Save()
    {
        File.WriteAllText(ConfigurationFilePath, JsonSerializer.Serialize(Configuration, JsonOptions));
    }
}

/*
 * Key-based configuration store where values are written as strings but read back as object.
 */
namespace Talnerex.SEM.Platform
{
    public interface IConfigurationService
    {
        bool HasConfiguration(string key);
        object GetConfiguration(string key);
        void SetConfiguration(string key, string value);

        void Clear();
    }
}

using System.Configuration;

namespace TAWS.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono writes the settings that were not changed as empty values, which read back as empty
        /// strings (AlertIP among them), so each is marked changed before they are written.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty p in Properties)
                this[p.Name] = this[p.Name];
            base.Save();
        }
    }
}

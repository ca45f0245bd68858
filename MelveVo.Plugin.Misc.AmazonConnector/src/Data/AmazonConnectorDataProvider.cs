using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using Nop.Core.Infrastructure;
using Nop.Data;
using System.Text;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    /// <summary>
    /// Runs the plugin's SQL scripts to install, remove and update the data scheme.
    /// </summary>
    public class AmazonConnectorDataProvider
    {
        #region Private Fields

        private readonly INopDataProvider _nopDataProvider;
        private readonly INopFileProvider _fileProvider;

        #endregion

        #region Ctor

        public AmazonConnectorDataProvider(INopDataProvider nopDataProvider, INopFileProvider fileProvider)
        {
            _nopDataProvider = nopDataProvider;
            _fileProvider = fileProvider;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Gets the SQL script from file
        /// </summary>
        /// <param name="name">File name</param>
        /// <returns>SQL script as string</returns>
        private string GetSqlFromFile(string name)
        {
            var filePath = _fileProvider.MapPath($"{PluginLog.Folder}/Query/{name}");

            if (!_fileProvider.FileExists(filePath))
            {
                return "";
            }
            return _fileProvider.ReadAllText(filePath, Encoding.Default);
        }

        /// <summary>
        /// Execute SQL script
        /// </summary>
        /// <param name="sqlScript">SQL script</param>
        private void ExecuteSql(string sqlScript)
        {
            if (string.IsNullOrWhiteSpace(sqlScript))
                return;

            if (_nopDataProvider is MsSqlNopDataProvider mySqlNopDataProvider)
                mySqlNopDataProvider.ExecuteSqlScript(sqlScript);
            else if (_nopDataProvider is MySqlNopDataProvider mnMySqlNopDataProvider)
                mnMySqlNopDataProvider.ExecuteSqlScript(sqlScript);
        }

        /// <summary>
        /// Execute SQL from file
        /// </summary>
        /// <param name="fileName">File name</param>
        private void ExecuteSqlFromFile(string fileName)
        {
            this.ExecuteSql(GetSqlFromFile(fileName));
        }

        /// <summary>
        /// Update db to version 4.21.2
        /// </summary>
        private void UpdateDbTo4212()
        {
            // Create db scheme
            this.ExecuteSqlFromFile("4212.Update.Scheme.sql");
        }

        /// <summary>
        /// reset query
        /// </summary>
        private void ResetDB()
        {
            this.ExecuteSqlFromFile("ResetDB.sql");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Install data scheme
        /// </summary>
        public void Install()
        {
            this.UpdateDbTo4212();
        }

        /// <summary>
        /// Uninstall data scheme
        /// </summary>
        public void Uninstall()
        {
            string sql = "";
            if (_nopDataProvider is MsSqlNopDataProvider)
            {
                sql = "block query";
            }
            if (!string.IsNullOrWhiteSpace(sql))
            {
                this.ExecuteSql(sql);
            }
            this.ResetDB();
        }

        /// <summary>
        /// Update from the given version
        /// </summary>
        /// <param name="version">Current plugin version</param>
        public void Update(int version)
        {
            //Update Locales
            InstallLocaleResources lr = new InstallLocaleResources($"{PluginLog.Folder}/Content/LocaleResources/LangList.json", false);
            lr.Update();
            if (version == 303)
            {
                this.ExecuteSqlFromFile("3034.Update.Scheme.sql");
                this.UpdateDbTo4212();
            }
        }

        #endregion
    }
}

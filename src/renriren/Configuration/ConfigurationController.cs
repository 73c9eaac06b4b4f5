/*
 * Keeps one shared list of ConfigurationImp objects and loads or saves all of them against a
 * single AMS.Profile.Xml profile. A new profile is created for each call and released when the
 * call ends. Objects are visited in the order they were registered. An exception from one object
 * is logged and the loop moves on to the next.
 */
using System;
using System.Collections;
using renriren.Common;

namespace renriren.Configuration
{
    /// <summary>
    /// Summary Description ConfigurationController
    /// This class loads all configurations 
    /// </summary>
    public class ConfigurationController : IDisposable
    {
        private bool fdisposed = false;
        private AMS.Profile.Profile profile = null;
        private ArrayList ConfigList = new ArrayList();

        /// <summary> 
        /// Default Constructor
        /// </summary>
        protected ConfigurationController()
        {
        }

        /// <summary>
        /// Single Descriptor of this class
        /// </summary>
        public static ConfigurationController Instance
        {
            get
            {
                // Created on first access and reused afterwards; the protected constructor leaves
                // this as the only way in from outside.
                if (fInstance == null) fInstance = new ConfigurationController();
                return fInstance;
            }
        }
        ~ConfigurationController()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool isDisposing)
        {
            // After the first Dispose, later calls do nothing. Instance still returns the same
            // object, but its list is now empty, so Load and Save do nothing until objects are
            // registered again.
            if (fdisposed) return;
            if (isDisposing)
            {
            }
            try
            {
                ConfigList.Clear();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(this, "", "Error in disposing class", ex);
            }
            fdisposed = true;
        }
        protected static ConfigurationController fInstance = null;

        private void StartLoad()
        {
            // The profile field holds a value only between StartLoad and StopLoad.
            profile = new AMS.Profile.Xml();
        }
        private void StopLoad()
        {
            profile = null;
        }
        public void Load()
        {
            StartLoad();
            ConfigurationImp con = null;
            for (int i = 0; i < ConfigList.Count; i++)
            {
                try
                {
                    con = ConfigList[i] as ConfigurationImp;
                    con.Load(profile);
                }
                catch (Exception ex)
                {
                    // The item ID is the runtime type name of the object that failed.
                    ApplicationLogger.Error(this, con.GetType().ToString(), "Error in loading configuration", ex);
                }
            }
            StopLoad();
        }
        public void Save()
        {
            StartLoad();
            ConfigurationImp con = null;
            for (int i = 0; i < ConfigList.Count; i++)
            {
                try
                {
                    con = ConfigList[i] as ConfigurationImp;
                    con.Save(profile);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.Error(this, con.GetType().ToString(), "Error in saving configuration", ex);
                }
            }
            StopLoad();
        }
        /// <summary>
        /// There is no duplicate check, so an object registered twice is loaded and saved twice.
        /// </summary>
        public void RegisterConfiguration(ConfigurationImp config)
        {
            ConfigList.Add(config);
        }
    }
}

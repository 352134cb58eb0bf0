/*
 * Starts and stops the controller's background workers and holds the demo-mode settings kept in
 * configuration. Init must run first: it prepares the database and loads the demo flag and
 * parameters that the properties return. Start brings up the network worker, the device drivers,
 * the node pollers, and then the tank, trough, timing and signal workers. Stop asks each worker to
 * halt, waits for the ones that switch outputs, and only then stops nodes and devices.
 */
using Newtonsoft.Json;

namespace FtCore
{
    public class CoreManager
    {
        public static string VERSION = "V1.7.5";
        private static bool mDemoMode;
        private static DemoParamsInfo mDemoParams;

        public static void Init()
        {
            FtData.DataManager.InitDatabase();
            // bool.Parse throws unless the stored value reads "true" or "false" in any case, and
            // Init then stops before the demo parameters are loaded.
            mDemoMode = bool.Parse(FtData.ConfigData.GetOne(FtData.ConfigData.DEMO_MODE));
            string json = FtData.ConfigData.GetOne(FtData.ConfigData.DEMO_PARAMS);
            if (!string.IsNullOrEmpty(json))
                mDemoParams = JsonConvert.DeserializeObject<DemoParamsInfo>(json);
            // Covers both an empty DEMO_PARAMS and JSON that deserialises to null, so DemoParams
            // is never null after Init.
            if (mDemoParams == null)
                mDemoParams = new DemoParamsInfo();
        }

        public static void Start()
        {
            NetManager.Start();
            DeviceManager.Start();
            NodeManager.UpdateNode();
            FermentManager.Start();
            TroughManager.Start();
            TimingManager.Start();
            SignalManager.Start();
        }

        public static void Stop()
        {
            SignalManager.Stop();
            NetManager.Stop();
            TimingManager.Stop();
            FermentManager.Stop();
            TroughManager.Stop();
            // Busy-waits with no sleep until all three report they are no longer running, so node
            // shutdown, which closes outputs, comes after their last pass.
            do
            {
            }
            while (TimingManager.IsRun() || FermentManager.IsRun() || TroughManager.IsRun());
            NodeManager.Stop();
            DeviceManager.Stop();
            // DeviceManager clears its flag only after disconnecting its drivers on its next pass,
            // which can take about a second.
            do
            {
            }
            while (DeviceManager.IsRun());
        }

        public class DemoParamsInfo
        {
            public double Ph { get; set; }
        }

        public static bool IsTestMode { get; set; }

        public static bool DemoMode
        {
            get
            {
                return mDemoMode;
            }
            set
            {
                mDemoMode = value;
                // Persisted at once as "True" or "False", which is the form Init parses back.
                FtData.ConfigData.UpdateValue(FtData.ConfigData.DEMO_MODE, mDemoMode.ToString());
            }
        }

        public static DemoParamsInfo DemoParams
        {
            get
            {
                return mDemoParams;
            }
            set
            {
                mDemoParams = value;
                // Setting null stores the JSON text "null". On the next start Init deserialises
                // that to null and falls back to a default instance.
                FtData.ConfigData.UpdateValue(FtData.ConfigData.DEMO_PARAMS, JsonConvert.SerializeObject(mDemoParams));
            }
        }
    }
}

// Stand-in for the licensing wrapper, which this machine can't have. It always refuses: there is no
// licence service here, so CanRun returns 0 and __rl stays 0.
namespace AASync.AASyncCore {
    public static class WrapperBase {
        public static int __rl {
            get { return 0; }
        }

        public static void GetRL(ref string aMessage) {
            aMessage = "no licence service is available";
        }

        public static int CanRun() {
            return 0;
        }
    }
}

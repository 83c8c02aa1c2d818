using System.ComponentModel;

namespace SolmeRex
{
    public class PollWorker : BackgroundWorker
    {
        private static PollWorker _instance;
        public static PollWorker Instance
        {
            get
            {
                return _instance ?? (_instance = new PollWorker());
            }
        }
    }
}

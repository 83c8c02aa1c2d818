using System.Collections.Generic;
using System.ComponentModel;
using SolmeRex.Actions;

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

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            e.Result = Poll();
            base.OnDoWork(e);
        }

        /// <summary>
        /// Posts poll/ with the account's key and hash. An account sent back is reloaded, and a
        /// logout clears the saved account. Null when no answer came.
        /// </summary>
        internal PollData Poll()
        {
            var data = DIPInterface.Instance.Post("poll/", new Dictionary<string, object> {
                { "key", Account.Instance.key },
                { "hash", Account.Instance.Hash }
            }, typeof(PollData), 120).Payload as PollData;

            if (data?.user != null)
            {
                new ReloadAccount(data.user).Process();
            }

            if (data?.logout == true)
            {
                Settings.Instance.account = null;
            }

            return data;
        }
    }
}

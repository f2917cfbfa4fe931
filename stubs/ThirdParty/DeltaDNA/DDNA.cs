// Stand-in for the DeltaDNA analytics SDK entry point: analytics is not rebuilt, so calls are accepted and nothing is sent anywhere.
using System;

namespace DeltaDNA
{
    public class DDNA
    {
        private static DDNA sInstance;

        private DDNA()
        {
        }

        public static DDNA Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new DDNA();
                }
                return sInstance;
            }
        }

        public void StartSDK()
        {
        }

        public void RecordEvent(GameEvent gameEvent)
        {
        }

        // No consent region applies here: the callback is told at once that consent is not required.
        public void IsPiplConsentRequired(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void SetPiplConsent(bool dataUse, bool dataExport)
        {
        }
    }
}

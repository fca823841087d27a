using System;

namespace WelriRix.Language
{
    /// <summary>
    /// Arguments of LanguageHandler.LanguageChanged
    /// </summary>
    public class LanguageUpdatedArgs : EventArgs
    {
        public LanguageUpdatedArgs(string strInfo)
        {
            this.strInfo = strInfo;
        }

        /// <summary>Text passed by the handler</summary>
        public string strInfo { get; private set; }
    }
}

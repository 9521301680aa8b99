using net.zalvevex.wellania.namedpipe.messaging.logging;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging {
    /// <summary>
    /// This class serves logging needs to IceMessaging and is invoked whenever it needs a new IceLogger.
    /// 
    /// Implements the messaging library's ILoggerFactory.
    /// </summary>
    internal class UnityDebugLoggerFactory : ILoggerFactory {
        private bool infoEnabled, warnEnabled, errorEnabled, debugEnabled;


        public UnityDebugLoggerFactory(bool infoEnabled, bool warnEnabled, bool errorEnabled, bool debugEnabled) {
            this.infoEnabled = infoEnabled;
            this.warnEnabled = warnEnabled;
            this.errorEnabled = errorEnabled;
            this.debugEnabled = debugEnabled;
        }
        /// <summary>
        /// Every logger made by this factory shares the level flags given to the factory's
        /// constructor.
        /// </summary>
        public ILogger CreateLogger(string name) {
            return new UnityDebugLogger(name, infoEnabled, warnEnabled, errorEnabled, debugEnabled);
        }
    }
}

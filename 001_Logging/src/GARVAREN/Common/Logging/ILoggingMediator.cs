/*
 * Extends ILogger with a name-keyed logger registry and selection of the current logger.
 */
using System.Collections.Generic;

namespace GARVAREN.Common.Logging
{
	internal interface ILoggingMediator : ILogger
	{
        Dictionary<string, ILogger> Loggers { get; }

        void RegisterLogger(ILogger logger);
        void SetLogger(string applicationName);
    }
}

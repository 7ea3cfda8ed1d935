using System;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Sections;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class DelServiceDirective
    {
        private readonly DirectiveBase _directiveBase;
        private string? _serviceName;
        private int? _flags;
        private string? _eventLogType;
        private string? _eventName;

        public DelServiceDirective(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        public static Predicate<DirectiveBase> Condition =>
            dir => dir?.Key == Constants.DelServiceDirectiveKey &&
                   dir?.Values?.Count > 0;

        /// <summary>
        /// The name of service to be removed.
        /// </summary>
        public string? ServiceName => _serviceName ??= _directiveBase?.Values?.ElementAtOrDefault(0);

        /// <summary>
        /// Specifies certain removal options. As of Windows Server 2003,
        /// this member can be set to the following value:
        /// 0x00000001 (SPSVCINST_STOPSERVICE): Stop the service before removing it.
        /// Do not use this flag for disable-failure actions because
        /// its use would result in a potential deadlock condition.
        /// The inclusion of this flag does not imply that failure actions are disabled automatically.
        /// Supporting this flag is optional.
        /// </summary>
        public int? Flags
        {
            get
            {
                if (_flags == null)
                {
                    string? value = _directiveBase.Values?.ElementAtOrDefault(1);

                    if (string.IsNullOrEmpty(value))
                    {
                        _flags = null;
                        return _flags;
                    }

                    _flags = Convert.ToInt32(value, Sections.Constants.PrefixedNumberBase);
                }

                return _flags;
            }
        }

        /// <summary>
        /// Specifies the Event Log type of the event log message that will appear
        /// if the Flags member specifies that the service will stop.
        /// </summary>
        public string? EventLogType => _eventLogType ??= _directiveBase?.Values?.ElementAtOrDefault(2);

        /// <summary>
        /// Specifies the event name in the MessageId file
        /// for the event log message that is created when service is stopped
        /// and whether the the Flags member is set to 1.
        /// Otherwise, this member is ignored.
        /// </summary>
        public string? EventName => _eventName ??= _directiveBase?.Values?.ElementAtOrDefault(3);
    }
}

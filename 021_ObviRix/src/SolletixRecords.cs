/*
 * The SOLLETIX event records that SOLLETIXEvents collects from the trace and writes to its reports.
 */
using System;

namespace ObviRix
{
    /// <summary>Event 1: the version of a scope.</summary>
    public class SolletixVersion
    {
        public string Scope;
        public string Version;
        public DateTime Ts;

        public SolletixVersion(string scope, string version, DateTime ts)
        {
            Scope = scope;
            Version = version;
            Ts = ts;
        }
    }

    /// <summary>Event 2: the policy in force.</summary>
    public class SolletixPolicy
    {
        public string PolicyName;
        public DateTime Ts;

        public SolletixPolicy(string policyName, DateTime ts)
        {
            PolicyName = policyName;
            Ts = ts;
        }
    }

    /// <summary>Event 4: one value of a participant.</summary>
    public class SolletixData
    {
        public string ParticipantName;
        public string Name;
        public string Value;
        public string ValueType;
        public DateTime Ts;

        public SolletixData(string participantName, string name, string value, string valueType, DateTime ts)
        {
            ParticipantName = participantName;
            Name = name;
            Value = value;
            ValueType = valueType;
            Ts = ts;
        }
    }

    /// <summary>Event 5: an EVENT, its EVENTDATA, or an ERROR of a participant.</summary>
    public class SolletixEventError
    {
        public string Type;
        public string ParticipantName;
        public string Name;
        public string Value;
        public string ValueType;
        public DateTime Ts;

        public SolletixEventError(string type, string participantName, string name, string value, string valueType, DateTime ts)
        {
            Type = type;
            ParticipantName = participantName;
            Name = name;
            Value = value;
            ValueType = valueType;
            Ts = ts;
        }
    }

    /// <summary>The count of the ERROR events of one participant, name and value type.</summary>
    public class SolletixError
    {
        public string ParticipantName;
        public string Name;
        public string ValueType;
        public int Count;

        public SolletixError(string participantName, string name, string valueType, int count)
        {
            ParticipantName = participantName;
            Name = name;
            ValueType = valueType;
            Count = count;
        }
    }
}

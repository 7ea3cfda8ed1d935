/*
 * Holds the service policy for every component (a single instance, never null). LoadPolicy reads
 * it from a JSON file; Policy stays null until a policy is loaded or set.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Intel.SUR.Common
{
    public class PolicyManager
    {
        private static readonly PolicyManager _instance = new PolicyManager();

        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private PolicyManager()
        {
        }

        public static PolicyManager Instance
        {
            get { return _instance; }
        }

        public PolicyContent Policy { get; set; }

        public static PolicyContent ParsePolicy(string json)
        {
            return JsonSerializer.Deserialize<PolicyContent>(json, _jsonOptions);
        }

        /// <summary>
        /// Reads the policy JSON file into Policy. On failure it logs, keeps the previous policy and
        /// answers false.
        /// </summary>
        public bool LoadPolicy(string policyFilePath, SvcLogger logger = null)
        {
            try
            {
                PolicyContent policy = ParsePolicy(File.ReadAllText(policyFilePath));
                if (policy == null)
                {
                    throw new InvalidDataException("the policy file holds no policy");
                }
                Policy = policy;
                logger?.Log(SvcLogger.LogLevel.Information, "Policy loaded from " + CommonHelper.RemoveUserProfileStrings(policyFilePath));
                return true;
            }
            catch (Exception e)
            {
                logger?.Log(SvcLogger.LogLevel.Error, "Cannot load the policy from " + CommonHelper.RemoveUserProfileStrings(policyFilePath) + ": " + e.Message);
                return false;
            }
        }

        /// <summary>The priority of the analyzer worker threads: the policy's value, else BelowNormal.</summary>
        public ThreadPriority GetALTWorkerThreadPriority()
        {
            ThreadPriority priority;
            if (Policy != null && !string.IsNullOrWhiteSpace(Policy.ATLWorkerThreadPriority)
                && Enum.TryParse(Policy.ATLWorkerThreadPriority.Trim(), true, out priority)
                && Enum.IsDefined(typeof(ThreadPriority), priority))
            {
                return priority;
            }
            return ThreadPriority.BelowNormal;
        }
    }
}

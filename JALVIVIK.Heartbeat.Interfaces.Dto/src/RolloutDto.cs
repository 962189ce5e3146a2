using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Serialized by name, so renaming a member breaks peers while reordering does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RolloutTaskStatus
    {
        Prepared,
        Canceled,
        Warning,
        Error,
        Finished,
        Downloaded,
        Running,
        Waiting
    }

    /// <summary>
    /// The type name is part of the API as spelled; members travel by name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SotwareDistributionType
    {
        OsOnly,
        AppsOnly,
        OsAndApps
    }

    /// <summary>
    /// Public fields with empty-string defaults, so a missing JSON member leaves "" rather than
    /// null.
    /// </summary>
    public class Artifact
    {
        public Guid SoftwareArtifactId;
        /// <summary>
        /// Size is an int, so artifacts of 2 GiB or more cannot be represented.
        /// </summary>
        public int Size;
        public string Sha256Hash = "";
        public string fileName = "";
        public string downloadLinkFile = "";
        public string downloadLinkChunks = "";
    }

    public class RolloutTask
    {
        public int TaskUuid { get; set; }
        public int TaskId { get; set; }
        public List<Artifact> Artifacts { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public RolloutTaskStatus Status { get; set; }
        public string Details { get; set; }
        public Guid SoftwareDistributionId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SotwareDistributionType SoftwareDistributionType { get; set; }
        /// <summary>
        /// ProgressCnt and ProgressOf are nullable so "no progress known" differs from 0 of 0.
        /// </summary>
        public int? ProgressCnt { get; set; }
        public int? ProgressOf { get; set; }
    }

    public class RolloutTaskFeedback
    {

        [JsonConverter(typeof(StringEnumConverter))]
        public RolloutTaskStatus Status { get; set; }

        public string Details { get; set; }
        public int? ProgressCnt { get; set; }
        public int? ProgressOf { get; set; }
    }

    /// <summary>
    /// Non-nullable counterpart of the progress pair; absent values read as 0.
    /// </summary>
    public class RolloutProgressDto
    {
        public int Cnt;
        public int Of;
    }

    public class RolloutTaskDto
    {
        public Guid TaskId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public RolloutTaskStatus Status { get; set; }
        /// <summary>
        /// Unlike Status, Type has no string converter, so it serializes as a number and depends on
        /// member order.
        /// </summary>
        public SotwareDistributionType Type { get; set; }
        public Guid SofwareUuid { get; set; }
        public string SoftwareIdentifier { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }
        public RolloutDependenciesDto Dependencies { get; set; }
        public List<RolloutTaskSourceDto> Sources { get; set; }
        public RolloutProgressDto Progress { get; set; }
    }

    public class RolloutTaskFeedbackDto
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public RolloutTaskStatus Status { get; set; }
        public string Details { get; set; }
        /// <summary>
        /// Property name is part of the JSON contract as spelled.
        /// </summary>
        public RolloutProgressDto Progess { get; set; }
    }

    public class RolloutTaskSourceDto
    {
        public Guid SourceId { get; set; }
        public string Type { get; set; }
        public string Architecture { get; set; }
        public string URL { get; set; }
        public string Sha256Checksum { get; set; }
        public string Arguments { get; set; }
    }
}

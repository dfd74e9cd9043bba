namespace EasyLink.Enum
{
    /// <summary>
    /// The life of a job template download: Downloaded, then after upload Complete, then
    /// Validated (or FailedToValidate), then Processed (or FailedToProcess).
    /// </summary>
    public enum JobTemplateDownloadStatus
    {
        Downloaded = 1,
        Complete = 2,
        Validating = 3,
        Validated = 4,
        FailedToValidate = 5,
        Processing = 6,
        Processed = 7,
        FailedToProcess = 8
    }

    /// <summary>
    /// WinterAndSummer templates get two visits, the others one.
    /// </summary>
    public enum Season
    {
        Summer = 1,
        Winter = 2,
        WinterAndSummer = 3
    }

    public enum JobCreationSource
    {
        MenuDALDEFEN = 1
    }
}

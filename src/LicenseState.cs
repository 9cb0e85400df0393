namespace App
{
    /// <summary>The licence state a status record carries (TaskRecord.State).</summary>
    public enum LicenseState { NotActivated, Activated, ActivatedUntil, Trial, TrialUsedUp, Expired, Inactive, Suspended, ExpiredInGrace }

    public enum AccessLevel { A }
}

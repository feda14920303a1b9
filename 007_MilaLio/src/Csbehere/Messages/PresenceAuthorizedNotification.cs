namespace Csbehere.Messages
{
    /// <summary>
    /// Work time changes and vacations were just authorized.
    /// </summary>
    public class PresenceAuthorizedNotification
    {
        public PresenceAuthorizedNotification(int[] wtcids, int[] vacids)
        {
            this.wtcids = wtcids;
            this.vacids = vacids;
        }

        public int[] wtcids { get; }
        public int[] vacids { get; }
    }
}

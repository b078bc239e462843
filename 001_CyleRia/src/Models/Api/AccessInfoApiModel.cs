namespace CyleRia.Models.Api
{
    /// <summary>
    /// AccessMode is one of DeviceRegisteredTrial, DeviceRegisteredTrialExpired, UserRegisteredTrial,
    /// UserRegisteredTrialExpired or Subscribed.
    /// </summary>
    public class AccessInfoApiModel
    {
        public string AccessMode { get; set; }

        public double TrialDaysRemaining { get; set; }
    }
}

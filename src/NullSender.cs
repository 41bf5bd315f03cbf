namespace Nordetra.ServiceModel.Channels
{
    /// <summary>
    /// Sender type of a transport that has no sending channel.
    /// </summary>
    public class NullSender
    {
    }
}

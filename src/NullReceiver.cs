namespace Nordetra.ServiceModel.Channels
{
    /// <summary>
    /// Receiver type of a transport that has no receiving channel.
    /// </summary>
    public class NullReceiver
    {
    }
}

namespace KactusDiscovery
{
  using System;
  using System.ServiceModel;

  /// <summary>
  /// Opens a session channel of contract T to the first of two redundant app servers that can be
  /// reached: valueA, and valueB when valueA fails, whatever the failure's type.
  /// </summary>
  public class ServiceWrapper<T>
  {
    public T Channel { get; private set; }

    public ServiceWrapper(string valueA, string valueB)
    {
      try
      {
        Channel = Open(valueA);
      }
      catch (Exception)
      {
        Channel = Open(valueB);
      }
    }

    private static T Open(string address)
    {
      ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
      try
      {
        T channel = factory.CreateChannel();
        ((IClientChannel)channel).Open();
        return channel;
      }
      catch (Exception)
      {
        factory.Abort();
        throw;
      }
    }
  }
}

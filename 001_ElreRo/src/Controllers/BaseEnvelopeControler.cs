/*
 * Gives each controller type a lazily created single instance and passes envelopes one at a time
 * through a per-instance lock to ReceivedEnvelopeInner.
 */
using System;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;

namespace ElreRo.Controllers
{
  abstract class BaseEnvelopeControler<T> where T : class
  {
    /// <summary>
    /// Static members of a generic class exist once per closed type, so each controller T has its
    /// own StationStatus and instance.
    /// </summary>
    public static StationStatus StationStatus { get; set; }

    private static T _instance;
    public static T Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = Activator.CreateInstance(typeof(T)) as T;
        }
        return _instance;
      }
    }

    private object _envelopeLock = new object();

    public void ReceivedEnvelope(Envelope envelope)
    {
      lock (_envelopeLock)
      {
        ReceivedEnvelopeInner(envelope);
      }
    }

    public abstract void ReceivedEnvelopeInner(Envelope envelope);
  }
}

/*
 * Relays app-update messages between the GUI and the update station. Requests go out through
 * GUIServiceClient, and incoming envelopes are unpacked into the static AppUpdateModel and
 * Progress fields and announced through static events. CheckForAppUpdate comes first, and its
 * UpdateAvailable reply fills AppUpdateModel. StartUpdate then sends that model back, and before
 * any reply it sends the fresh default model instead.
 */
using System;
using System.Windows;
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Comunication;

namespace ElreRo.Controllers
{
  class AppUpdateControler: BaseEnvelopeControler<AppUpdateControler>, IControler
  {
    public static event EventHandler UpdateAvailableReceived;
    public static event EventHandler ProgressReceived;
    public static event EventHandler InfoReceived;
    public static event EventHandler EnvelopeReceived;

    public static AppUpdateModel AppUpdateModel = new AppUpdateModel();
    public static float Progress = 0;

    public override void ReceivedEnvelopeInner(Envelope envelope)
    {
      TryCatch.Exec(
        () =>
        {
          // The station status is stored before the payload check, so envelopes without data still
          // update it.
          StationStatus = envelope.StationStatus;
          // Without serialized data only Info can be handled, because the Progress and
          // UpdateAvailable handlers deserialize the payload.
          if (string.IsNullOrEmpty(envelope.SerializedData))
          {
            if (envelope.Type == MessageType.Info) { HandleInfoEnvelope(envelope); }
            return;
          }

          switch (envelope.Type)
          {
            case MessageType.Progress:
              HandleProgressEnvelope(envelope); 
              break;
            case MessageType.Info:
              HandleInfoEnvelope(envelope);
              break;
            case MessageType.UpdateAvailable: 
              HandleUpdateAvailableEnvelope(envelope);
              break;
          }
        },
        null,
        () => EnvelopeReceived?.Invoke(this, null)
      );
    }

    void HandleInfoEnvelope(Envelope envelope)
    {
      InfoReceived?.Invoke(this, null);
    }

    void HandleProgressEnvelope(Envelope envelope)
    {
      Progress = envelope.GetData<float>();
      ProgressReceived?.Invoke(this, null);
    }

    void HandleUpdateAvailableEnvelope(Envelope envelope)
    {
      AppUpdateModel = envelope.GetData<AppUpdateModel>();
      UpdateAvailableReceived?.Invoke(this, null);
    }
    
    public static void StartUpdate()
    {
      var envelope = new Envelope
      {
        Sender = Station.Gui,
        Receiver = Station.AppUpdate,
        Type = MessageType.StartUpdate
      };
      // SavePath is written into the shared model just before it is serialized, so the stored
      // model keeps this path afterwards.
      AppUpdateModel.SavePath = Constants.TempPath;
      envelope.SetData(AppUpdateModel);
      GUIServiceClient.SendEnvelope(envelope);
    }

    public static void CheckForAppUpdate() {
      var envelope = new Envelope
      {
        Sender = Station.Gui,
        Receiver = Station.AppUpdate,
        Type = MessageType.UpdateAvailable
      };

      GUIServiceClient.SendEnvelope(envelope);
    }
  }
}

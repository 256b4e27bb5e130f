/*
 * Stores the last removable-disk response from the station and raises RemovableDiskReceived after
 * replacing it.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Language;
using System;

namespace ElreRo.Controllers
{
    class RemovableDiskControler : BaseEnvelopeControler<RemovableDiskControler>, IControler
    {
        public static RemovableDiskResponse RemovableDiskResponse = new RemovableDiskResponse();

        public static event EventHandler RemovableDiskReceived;

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            TryCatch.Exec(() =>
            {
                StationStatus = envelope.StationStatus;

                // The status is already stored at this point, but an empty payload keeps the old
                // response and raises no event.
                if (string.IsNullOrEmpty(envelope.SerializedData))
                {
                    return;
                }

                RemovableDiskResponse = envelope.GetData<RemovableDiskResponse>();

                RemovableDiskReceived?.Invoke(this, null);
            });
        }
    }
}

/*
 * Keeps a local copy of the whitelist and sends add, remove and refresh requests to the whitelist
 * station. Each incoming payload is merged by Id: unknown items are added as view objects, and
 * known ones are kept as they are so their Checked flags survive. Items missing from the payload
 * are dropped. WhiteListReceived fires only when this merge changed something. Removal requests
 * carry the Ids of checked items and leave the local list as it is.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Language;
using System;
using System.Collections.Generic;
using System.Linq;
using ElreRo.Common.Extensions;
using System.Windows.Media.Media3D;
using System.Windows.Forms;

namespace ElreRo.Controllers
{
    class WhitelistControler : BaseEnvelopeControler<WhitelistControler>, IControler
    {
        public static HashSet<WhiteListItemView> WhiteList = new HashSet<WhiteListItemView>();

        public static event EventHandler WhiteListReceived;

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            TryCatch.Exec(() =>
            {
                if (string.IsNullOrEmpty(envelope.SerializedData))
                {
                    return;
                }

                StationStatus = envelope.StationStatus;
                var changed = false;
                var envelopeData = envelope.GetData<HashSet<WhiteListItem>>();

                foreach (var whiteEnvelope in envelopeData)
                {
                    var existing = WhiteList.FirstOrDefault(w => w.Id == whiteEnvelope.Id);

                    // Existing entries are not refreshed from the payload, so only additions and
                    // removals change the list.
                    if (existing == null)
                    {
                        var newItem = whiteEnvelope.CloneTo(new WhiteListItemView());
                        newItem.Checked = WhiteList.FirstOrDefault(w => w.Id == newItem.Id)?.Checked ?? false;
                        WhiteList.Add(newItem);                       
                        changed = true;
                    }
                }

                // After the additions, the list holds every incoming Id, so a count mismatch means
                // there are extra local items. For example, list A,B,C with payload A,D becomes
                // A,B,C,D, giving 2 against 4, and then B and C are removed.
                if(envelopeData.Count != WhiteList.Count)
                {
                    changed = true;

                    var itemsToDelete = WhiteList.Where(w => envelopeData.FirstOrDefault(e => e.Id == w.Id) == null);
                    // The items to delete are copied first because the Where query reads WhiteList
                    // lazily, and removing from a HashSet while enumerating it throws.
                    var deleteHolder = new HashSet<WhiteListItemView>();

                    foreach (var item in itemsToDelete)
                    {
                        deleteHolder.Add(item);
                    }

                    foreach (var del in deleteHolder)
                    {
                        WhiteList.Remove(del);
                    }
                }

                if (changed)
                {
                    WhiteListReceived?.Invoke(this, null);
                }
            });
        }

        public static void UpdateWhiteList()
        {
            Comunication.GUIServiceClient.SendEnvelope(new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.WhiteList,
                Type = MessageType.StartUpdate
            });
        }

        public static void RemoveSelected()
        {
            var envelope = new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.WhiteList,
                Type = MessageType.WhiteListRemove,
            };

            envelope.SetData(GetCheckedFiles().Select(w => new WhiteListItem { Id = w.Id }).ToHashSet());

            Comunication.GUIServiceClient.SendEnvelope(envelope);
        }

        public static void AddToWhiteList()
        {
            // Cancelling the dialog sends nothing, and the using block disposes the dialog either
            // way.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    var envelope = new Envelope
                    {
                        Sender = Station.Gui,
                        Receiver = Station.WhiteList,
                        Type = MessageType.WhiteListAdd
                    };

                    envelope.SetData(new HashSet<WhiteListItem>() { new WhiteListItem(dialog.FileName) });

                    Comunication.GUIServiceClient.SendEnvelope(envelope);
                }
            }
        }

        /// <summary>
        /// Returns a lazy query, so each enumeration reflects the Checked flags at that moment.
        /// </summary>
        public static IEnumerable<WhiteListItemView> GetCheckedFiles()
        {
            return WhiteList.Where(f => f.Checked);
        }
    }
}

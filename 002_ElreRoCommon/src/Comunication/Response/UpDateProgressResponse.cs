/*
 * Download progress snapshot holding Total, Downloaded and a creation time. Progress is a
 * percentage worked out on read. Speed is set only by the three-argument constructor, which
 * compares the new snapshot with the previous one. Chaining each new snapshot to the last gives
 * the rate between them.
 */
using System;

namespace ElreRo.Common.Comunication.Response
{
    [Serializable]
    public class UpdateProgressResponse 
    {
        /// <summary>
        /// Returns 0 unless both Total and Downloaded are positive. For example, 25 of 200 gives
        /// (25 / 200) * 100 = 12.5.
        /// </summary>
        public float Progress
        {
            get
            {
                if (Total > 0 && Downloaded > 0)
                {
                    return (Downloaded / Total) * 100;
                }

                return 0;
            }
        }

        public float Total { get; set; }

        public float Downloaded { get; set; }

        public float Speed { get; set; }

        /// <summary>
        /// Set once, when the object is constructed. CalculateSpeed uses it as the timestamp of
        /// this snapshot.
        /// </summary>
        public DateTime DateTime { get; } = DateTime.Now;
        public UpdateProgressResponse()
        {

        }
        public UpdateProgressResponse(UpdateProgressResponse prevProgress, float total, float dowloaded)
        {
            Total = total;
            Downloaded = dowloaded;
            CalculateSpeed(prevProgress);
        }

        /// <summary>
        /// Speed is the change in Downloaded per second of wall time. For example, going from 1000
        /// to 3000 across 2 seconds gives 1000. With no previous snapshot, Speed stays 0.
        /// </summary>
        private void CalculateSpeed(UpdateProgressResponse prevProgress)
        {
            if (prevProgress == null)
            {
                return;
            }

            var bytesDiff = Downloaded - prevProgress.Downloaded;
            var timeDiff = DateTime - prevProgress.DateTime;

            Speed = bytesDiff / (float)timeDiff.TotalSeconds;
        }
    }
}

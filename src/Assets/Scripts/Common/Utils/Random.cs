/*
 * Produces reproducible random numbers on top of UnityEngine.Random's shared global generator. It
 * stores the seed and counts draws, so reseeding and replaying that many draws brings the
 * generator back to the same point, which is how a loaded game resumes its sequence.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

namespace Utils
{
    [Serializable]
    public class Random : IXmlSerializable
    {
        #region Fields

        private int seed;
        private int timesUsed = 0;

        #endregion // Fields

        #region Constructors

        public Random(int seed)
        {
            this.seed = seed;
            this.timesUsed = 0;
            Initialize();
        }

        #endregion // Constructors

        #region Private Constructors - Public Constructors Make Call To Those

        private Random() { } // Serialization only

        #endregion // Private Constructors - Public Constructors Make Call To Those

        #region Methods

        /// <summary>
        /// Reseeds and replays: with timesUsed at 5, the field is zeroed, the seed is reapplied,
        /// and Next is called until the count is 5 again.
        /// </summary>
        public void EnsureConsistency()
        {
            int times = timesUsed;
            timesUsed = 0;
            Initialize();
            FastForward(times);
        }

        /// <summary>
        /// The result is in 0..maxValue-1, drawn from the global generator.
        /// </summary>
        public int Next(int maxValue)
        {
            this.timesUsed++;
            return UnityEngine.Random.Range(0, maxValue);
        }

        #endregion // Methods

        #region Private Methods

        /// <summary>
        /// The results are discarded; only the number of draws matters.
        /// </summary>
        private void FastForward(int times)
        {
            while (timesUsed < times)
            {
                Next(100);
            }
        }

        private void Initialize()
        {
            UnityEngine.Random.seed = seed;
        }

        #endregion // Private Methods

        #region IXmlSerializable

        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement("Random"); // <Random>

            seed = reader.ReadElementContentAsInt();
            // This is the target count. The field starts at 0 after the serialization constructor,
            // and FastForward advances it up to this value.
            int timesUsed = reader.ReadElementContentAsInt();

            reader.ReadEndElement(); // </Random>

            Initialize();
            FastForward(timesUsed);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("seed", seed.ToString());
            writer.WriteElementString("timesUsed", timesUsed.ToString());
        }

        #endregion // IXmlSerializable
    }
}

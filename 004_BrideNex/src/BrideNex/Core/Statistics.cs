using System;

namespace BrideNex.Core
{
    
    /// <summary>
    /// Modbus server statistics. Eeach counter supports counting up to 18446744073709550615
    /// before setting to zero.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Each counter starts at zero and only changes through the Record methods or Reset.
        /// </summary>
        private UInt64 numRequest;
        private UInt64 numRequestsWithIllegalPDU;
        private UInt64 numRequestsWithIllegalADUorPHY;
        private UInt64 numBytesIn;
        private UInt64 numBytesOut;

        /// <summary>
        /// Creates a new Modbus server statistics register.
        /// </summary>
        public Statistics()
        {
        }

        /// <summary>
        /// Add to requests counter and wrap around at max UInt64 value for ULONG_MAX.
        /// </summary>
        /// <param name="number">Add to value.</param>
        internal void RecordIncomingRequest(UInt32 number)
        {
            // The reset happens before the add, once the counter is above 18446744073709550615.
            // That value is 1000 below the UInt64 maximum. For example, a counter at
            // 18446744073709550616 becomes just the added number.
            if (numRequest > 18446744073709550615UL)
            {
                numRequest = 0;
            }

            // The addend is a UInt32, so one call adds at most 4294967295.
            numRequest += number;
        }

        /// <summary>
        /// Add to requests with illegal PDU counter and wrap around at max UInt64 value for ULONG_MAX.
        /// </summary>
        /// <param name="number">Add to value.</param>
        internal void RecordIncorrectRequest(UInt32 number)
        {
            // The same rule as the request counter applies: the counter resets to zero before the
            // add once it is above 18446744073709550615.
            if (numRequestsWithIllegalPDU > 18446744073709550615UL)
            {
                numRequestsWithIllegalPDU = 0;
            }

            numRequestsWithIllegalPDU += number;
        }

        /// <summary>
        /// Add to requests with illegal PDU or physical layer counter and wrap around at max UInt64 
        /// value for ULONG_MAX.
        /// </summary>
        /// <param name="number">Add to value.</param>
        internal void RecordUnparseableRequest(UInt32 number)
        {
            // This uses the same threshold and reset-before-add order as the other counters.
            if (numRequestsWithIllegalADUorPHY > 18446744073709550615UL)
            {
                numRequestsWithIllegalADUorPHY = 0;
            }

            numRequestsWithIllegalADUorPHY += number;
        }

        /// <summary>
        /// Add to input byte counter and wrap around at max UInt64 value for ULONG_MAX.
        /// </summary>
        /// <param name="number">Add to value.</param>
        internal void RecordIncomingBytes(UInt32 number)
        {
            // Byte counts can be large per call, so this counter reaches the threshold fastest; it
            // resets before adding.
            if (numBytesIn > 18446744073709550615UL)
            {
                numBytesIn = 0;
            }

            numBytesIn += number;
        }

        /// <summary>
        /// Add to output byte counter and wrap around at max UInt64 value for ULONG_MAX.
        /// </summary>
        /// <param name="number">Add to value.</param>
        internal void RecordOutgoingBytes(UInt32 number)
        {
            // This uses the same threshold and reset-before-add order as the incoming byte
            // counter.
            if (numBytesOut > 18446744073709550615UL)
            {
                numBytesOut = 0;
            }

            numBytesOut += number;
        }

        /// <summary>
        /// Reset all values.
        /// </summary>
        public void Reset()
        {
            // All five counters are cleared together, so the counts stay consistent with each
            // other after a reset.
            numRequest = 0;
            numRequestsWithIllegalADUorPHY = 0;
            numBytesOut = 0;
            numBytesIn = 0;
            numRequestsWithIllegalPDU = 0;
        }

        /// <summary>
        /// Number of frames received with valid check.
        /// </summary>
        /// <returns>Requests received in range 0U..18446744073709550615UL.</returns>
        public UInt64 GetNumberIncomingRequests()
        {
            // The read is a plain field read with no locking around it.
            return numRequest;
        }

        /// <summary>
        /// Number of faulty frames received.
        /// </summary>
        /// <returns>Requests received in range 0U..18446744073709550615UL.</returns>
        public UInt64 GetNumberIncorrectRequests()
        {
            return numRequestsWithIllegalPDU;
        }

        /// <summary>
        /// Number of parser errors detected or protocol exceptions.
        /// </summary>
        /// <returns>Requests received in range 0U..18446744073709550615UL.</returns>
        public UInt64 GetNumberUnparseableRequests()
        {
            return numRequestsWithIllegalADUorPHY;
        }

        /// <summary>
        /// Number of received bytes received.
        /// </summary>
        /// <returns>Requests received in range 0U..18446744073709550615UL.</returns>
        public UInt64 GetNumberIncomingBytes()
        {
            return numBytesIn;
        }

        /// <summary>
        /// Number of bytes sent.
        /// </summary>
        /// <returns>Requests received in range 0U..18446744073709550615UL.</returns>
        public UInt64 GetNumberOutgoingBytes()
        {
            return numBytesOut;
        }
    }
}

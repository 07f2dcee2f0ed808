/*
 * Keeps Modbus read requests keyed by string and turns them into the list of reads actually sent,
 * along with one result entry per request. AddReadRequest and RemoveReadItemRequest edit the keyed
 * dictionary and mark the build stale. BuildRequests then rebuilds activeRequest, either as one
 * read per request or, with Optimize on, as merged reads per slave and function. It also records
 * in each result the list position of the read that covers it. Callers get the outcome through
 * GetBuiltRequests and GetResults, and BuildRequests does nothing while the last build is still
 * current.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrideNex.Core;

namespace BrideNex.Master
{
    /// <summary>
    /// Holds the requests, the built read list and the results together, so results must be read
    /// from the same instance whose BuildRequests produced their offsets.
    /// </summary>
    public class ReadRequestCollection
    {
        #region Private Fields

        /// <summary>
        /// True when the built list matches the current requests. IsBuilt returns it, and add
        /// and remove set it back to false.
        /// </summary>
        private bool isBuilt;
        /// <summary>
        /// Set to true only at the end of an optimized build; a plain build leaves it false.
        /// </summary>
        private bool isOptimize;
        /// <summary>
        /// Chooses the build path in BuildRequests. Changing it does not clear isBuilt, so a new
        /// setting takes effect only after an add or remove marks the build stale.
        /// </summary>
        private bool optimizeRead;
        /// <summary>
        /// Source of every build; lookups and duplicate checks use the key that AddReadRequest
        /// writes onto each request.
        /// </summary>
        private Dictionary<string, ReadRequest> readRequest = new Dictionary<string, ReadRequest>();
        /// <summary>
        /// The reads produced by the last build, in the order that result offsets refer to; cleared
        /// at the start of each build.
        /// </summary>
        private List<ReadRequest> activeRequest = new List<ReadRequest>();
        private ReadRequest[] activeRequest1 = new ReadRequest[0];
        /// <summary>
        /// Results for the last build, one per request key; cleared and refilled by BuildRequests
        /// and handed out live by GetResults.
        /// </summary>
        private ReadResultCollection ReadResults = new ReadResultCollection();

        #endregion Private Fields

        #region Public Constructors

        public ReadRequestCollection()
        {
            isBuilt = false;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Gives the type name followed by the request count, for example " : 1 Item" or " : 3
        /// Items".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.GetType().ToString());
            sb.Append(" : ");
            sb.Append(this.readRequest.Count);
            sb.Append((this.readRequest.Count == 1 ? " Item" : " Items"));

            return String.Format(System.Globalization.CultureInfo.InvariantCulture, sb.ToString());
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Reports whether the current built list came from the optimized path; any add or remove
        /// sets it back to false until the next optimized build.
        /// </summary>
        public bool IsOptimize
        {
            get
            {
                return isOptimize;
            }
        }

        /// <summary>
        /// 
        /// Read flags to turn the optimization of read operation 
        /// on/off. Items with the same MBFunction and slave are sorted
        /// by address and merged into combined read ranges. 
        /// 
        /// </summary>
        public bool Optimize
        {
            get { return optimizeRead; }
            set { optimizeRead = value; }
        }

        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Returns a new array of the stored requests in dictionary enumeration order, so changing
        /// the array does not change the collection.
        /// </summary>
        public ReadRequest[] GetReadRequests()
        {
            var requests = new ReadRequest[readRequest.Count];
            readRequest.Values.CopyTo(requests, 0);
            return requests;
        }
        /// <summary>
        /// Validates the request, stamps it with the given key and stores it. A null request, an
        /// empty key, a key already present, a quantity below 1 or a negative address each throw.
        /// On success the last build is marked stale. Returns false only if the dictionary add
        /// itself fails.
        /// </summary>
        public bool AddReadRequest(string RequestKey, ReadRequest value)
        {
            lock (this)
            {
                if (value == null) { throw new Exception("ERROR_ATM_ItemIsEmpty"); }
                // The key is written onto the request before the checks, so the empty and
                // duplicate checks read this assigned value.
                value.RequestKey = RequestKey;
                if (string.IsNullOrEmpty(value.RequestKey)) { throw new Exception("ERROR_ATM_KeyIsEmpty"); }
                if (readRequest.ContainsKey(value.RequestKey)) { throw new Exception("ERROR_ATM_AlreadyAdded"); }
                if (value.Quantity < 1) { throw new Exception("ERROR_ATM_ValueIsNeg"); }
                if (value.ReadAddress < 0) { throw new Exception("ERROR_ATM_AddressIsNeg"); }
                try
                {
                    // Any change to the set invalidates both the built list and the optimized
                    // flag, so the next BuildRequests starts from scratch.
                    isOptimize = false;
                    this.isBuilt = false;
                    if (activeRequest1.Length != 0)
                    {
                        this.activeRequest1 = new ReadRequest[0];
                    }
                    this.readRequest.Add(value.RequestKey, value);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes by key and marks the build stale. An empty key throws, and an unknown key
        /// returns false and leaves the build as it is.
        /// </summary>
        public bool RemoveReadItemRequest(string RequestKey)
        {
            lock (this)
            {
                if (string.IsNullOrEmpty(RequestKey)) { throw new Exception("ERROR_ATM_KeyIsEmpty"); }
                if (readRequest.ContainsKey(RequestKey))
                {
                    readRequest.Remove(RequestKey);
                    this.isOptimize = false;
                    this.isBuilt = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Lets the caller skip rebuilding when nothing has changed since the last BuildRequests.
        /// </summary>
        internal bool IsBuilt()
        {
            return this.isBuilt;
        }

        /// <summary>
        /// Copy of the reads from the last build; positions match the offsets stored in the
        /// results.
        /// </summary>
        internal ReadRequest[] GetBuiltRequests()
        {
            return activeRequest.ToArray();
        }

        /// <summary>
        /// Same snapshot as GetReadRequests, for internal callers.
        /// </summary>
        internal ReadRequest[] GetRequestArray()
        {
            var requests = new ReadRequest[readRequest.Count];
            readRequest.Values.CopyTo(requests, 0);
            return requests;
        }

        /// <summary>
        /// Rebuilds the read list and the results when the build is stale. The optimized path sorts
        /// clones by slave, function and address and merges neighbours into fewer reads. The plain
        /// path makes one read per request, sized in bytes. Either way, each result gets the index
        /// of its covering read through SetOffset.
        /// </summary>
        internal void BuildRequests(eRegisterMode ModeType)
        {

            if (!this.isBuilt)
            {
                // Results are rebuilt alongside the reads; clearing first keeps AddResult from
                // failing on keys left from the previous build.
                this.ReadResults.GetResultDictionary().Clear();
                this.activeRequest.Clear();
                if (optimizeRead)
                {
                    ReadRequest[] value = new ReadRequest[this.readRequest.Values.Count];
                    this.readRequest.Values.CopyTo(value, 0);

                    // Merging and quantity changes act on these clones, not on the entries in
                    // readRequest.
                    ReadRequest[] clones = new ReadRequest[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        // The result is built from the original request, so it keeps the caller's
                        // quantity and type even though the clone may be changed below.
                        this.ReadResults.AddResult(value[i]);
                        clones[i] = value[i].Clone();
                    }
                    long key;
                    Array array = Array.CreateInstance(typeof(long), clones.Length);
                    for (int j = 0; j < clones.Length; j++)
                    {
                        // The key packs slave, function and address into one long, so a single
                        // sort orders by slave, then function, then address. This holds while
                        // addresses stay below 1000000 and function values times 1000000 stay
                        // below 100000000000. For example, slave 1, a function value of 3 and
                        // address 40 give 200000000000 + 3000000 + 40 = 200003000040.
                        long slaveKey = (clones[j].SlaveID + 1) *100000000000;
                        long functionKey = (long)clones[j].Function* 1000000;
                        key = slaveKey + functionKey + clones[j].ReadAddress;
                        array.SetValue(key, j);
                    }
                    // Sorts the clones in step with the keys, so requests for the same slave and
                    // function end up next to each other in ascending address order.
                    Array.Sort(array, clones);

                    //Optimizes the Address ranges based on functional code
                    int index = 0;
                    // Index counts the reads added so far and stays equal to activeRequest.Count,
                    // so index - 1 is always the last read, the only one a clone can merge into.
                    foreach (ReadRequest item in clones)
                    {
                        bool canMerge = false;
                        // A clone can only join the last read when slave and function match;
                        // because the clones are sorted, a change in either starts a new read.
                        if (((this.activeRequest.Count > 0) && (this.activeRequest[index - 1].Function == item.Function)) && (this.activeRequest[index - 1].SlaveID == item.SlaveID))
                        {
                            if ((item.Function == eMBFunction.F01_Read_Coils) || (item.Function == eMBFunction.F02_Read_Discrete_Inputs))
                            {

                                int previousEnd = 0;
                                int total = activeRequest[index - 1].Quantity;
                                previousEnd = activeRequest[index - 1].ReadAddress + total;
                                // For bit functions with fewer than 2016 bits, subtracting total %
                                // 2016 brings previousEnd back to the previous read's start. A
                                // previous read at 0 with 10 coils gives 10 - 10 = 0, so a request
                                // at 126 merges and one at 127 does not.
                                previousEnd -= total % 2016;
                                if (item.ReadAddress <= (previousEnd + 126))
                                {
                                    canMerge = true;
                                }
                            }
                            else
                            {
                                int previousEnd = 0;
                                int previousCount = 0;
                                // itemCount is the register count of this request, as the merge below
                                // counts it: booleans by the bytes their bits span.
                                bool bits = item.mTarget_Datatype == eDataType.BOOLEAN;
                                int itemCount = bits ? ModbusValueConverter.CountBytesForBits(item.StartBit, item.Quantity) : item.Quantity;
                                // Register counts depend on the mode: ToRegisterCount in 16-bit
                                // mode and ToAlignedRegisterCount in 32-bit mode. Any other mode
                                // leaves previousCount at 0 and itemCount as set above.
                                switch (ModeType)
                                {
                                    case eRegisterMode._16Bit:
                                        previousCount = ModbusValueConverter.ToRegisterCount(this.activeRequest[index - 1].Target_Datatype, this.activeRequest[index - 1].Quantity);
                                        itemCount = ModbusValueConverter.ToRegisterCount(bits ? eDataType.BYTE : item.mTarget_Datatype, itemCount);
                                        break;
                                    case eRegisterMode._32Bit:
                                        previousCount = ModbusValueConverter.ToAlignedRegisterCount(this.activeRequest[index - 1].Target_Datatype, this.activeRequest[index - 1].Quantity);
                                        itemCount = ModbusValueConverter.ToAlignedRegisterCount(bits ? eDataType.BYTE : item.mTarget_Datatype, itemCount);
                                        break;
                                }
                                previousEnd = this.activeRequest[index - 1].ReadAddress + previousCount;
                                // Same check for registers, using the register count from the
                                // mode, and keeping the merged read within 125 registers. For a
                                // previous read at 100 with 10 registers: 110 - 10 = 100, so a
                                // request that ends by 225 is merged.
                                previousEnd -= previousCount % 126;
                                if (item.ReadAddress + itemCount <= (previousEnd + 125))
                                {
                                    canMerge = true;
                                }                                                           
                            }
                        }
                        if ((this.activeRequest.Count > 0) & canMerge)
                        {
                            // Merging widens the last read: its start moves down if the clone
                            // starts lower, and its quantity grows to reach the clone's end in
                            // registers.
                            ReadRequest request = this.activeRequest[index - 1];
                            if (request.ReadAddress > item.ReadAddress)
                            {
                                request.ReadAddress = item.ReadAddress;
                            }
                            int itemEnd = 0;
                            // Boolean items on register functions are measured by the bytes their
                            // bits span, converted to registers, as in the merge check.
                            if ((item.mTarget_Datatype == eDataType.BOOLEAN) && ((item.Function == eMBFunction.F03_Read_Holding_Registers) || (item.Function == eMBFunction.F04_Read_Input_Register)))
                            {
                                switch (ModeType)
                                {
                                    case eRegisterMode._16Bit:
                                        itemEnd = item.ReadAddress + ModbusValueConverter.ToRegisterCount(eDataType.BYTE, ModbusValueConverter.CountBytesForBits(item.StartBit, item.Quantity));
                                        break;

                                    case eRegisterMode._32Bit:
                                        itemEnd = item.ReadAddress + ModbusValueConverter.ToAlignedRegisterCount(eDataType.BYTE, ModbusValueConverter.CountBytesForBits(item.StartBit, item.Quantity));
                                        break;
                                }
                            }
                            else
                            {
                                switch (ModeType)
                                {
                                    case eRegisterMode._16Bit:
                                        itemEnd = item.ReadAddress + ModbusValueConverter.ToRegisterCount(item.mTarget_Datatype, item.Quantity);
                                        break;
                                    case eRegisterMode._32Bit:
                                        itemEnd = item.ReadAddress + ModbusValueConverter.ToAlignedRegisterCount(item.mTarget_Datatype, item.Quantity);
                                        break;
                                }
                            }


                            // Quantity only grows, so a clone that ends inside the existing read
                            // leaves it unchanged. A read at 100 with 10 registers plus a clone at
                            // 105 needing 8 ends at 113, so the quantity becomes 13.
                            int mergedEnd = request.ReadAddress + request.Quantity;
                            if (itemEnd > mergedEnd)
                            {
                                request.SetQuantity(itemEnd - request.ReadAddress);
                            }
                            this.activeRequest[index - 1] = request;
                        }
                        else
                        {
                            // A clone that cannot merge becomes a new read, and index is its
                            // position in the list.
                            this.activeRequest.Add(item);
                            if ((item.Function == eMBFunction.F01_Read_Coils) || (item.Function == eMBFunction.F02_Read_Discrete_Inputs))
                            {
                                // Bit reads are marked BOOLEAN regardless of the clone's own type.
                                this.activeRequest[index].mTarget_Datatype = eDataType.BOOLEAN;
                            }
                            else if ((item.Function == eMBFunction.F03_Read_Holding_Registers) || (item.Function == eMBFunction.F04_Read_Input_Register))
                            {
                                // Register reads store their size as a register count, so later
                                // merge checks and extensions compare register numbers.
                                if (item.Target_Datatype == eDataType.BOOLEAN)
                                {
                                    switch (ModeType)
                                    {
                                        case eRegisterMode._16Bit:
                                            item.SetQuantity(ModbusValueConverter.ToRegisterCount(eDataType.BYTE, ModbusValueConverter.CountBytesForBits(item.StartBit, item.Quantity)));
                                            break;

                                        case eRegisterMode._32Bit:
                                            item.SetQuantity(ModbusValueConverter.ToAlignedRegisterCount(eDataType.BYTE, ModbusValueConverter.CountBytesForBits(item.StartBit, item.Quantity)));
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (ModeType)
                                    {
                                        case eRegisterMode._16Bit:
                                            item.SetQuantity(ModbusValueConverter.ToRegisterCount(item.Target_Datatype, item.Quantity));
                                            break;
                                        case eRegisterMode._32Bit:
                                            item.SetQuantity(ModbusValueConverter.ToAlignedRegisterCount(item.Target_Datatype, item.Quantity));
                                            break;
                                    }
                                }
                                                              
                                // The read's type then becomes one register word for the mode:
                                // USHORT in 16-bit mode and UINTEGER otherwise.
                                this.activeRequest[index].mTarget_Datatype = (ModeType.Equals(eRegisterMode._16Bit) ? eDataType.USHORT : eDataType.UINTEGER);
                            }
                            index++;
                        }
                        bool isAvailable = false;
                        // Each original request's result records the position of the read that now
                        // covers it, which is the last read whether the clone merged or started a
                        // new one.
                        this.ReadResults.GetReadItemResult(item.RequestKey, out isAvailable).SetOffset((this.activeRequest.Count - 1));
                    }

                    isOptimize = true;
                    isBuilt = true;
                }
                else
                {
                    // Without optimization, each request gets its own read. Its quantity is the
                    // data type's byte size times the request quantity, so two FLOAT values give 4
                    // * 2 = 8.
                    var requests = new ReadRequest[readRequest.Values.Count];
                    readRequest.Values.CopyTo(requests, 0);

                    for (long i = 0; i < readRequest.Values.Count; i++ )
                    {
                        var value = requests[i];
                        // Only start bit, quantity, address and tag are set on the new read; the
                        // original request is left unchanged and is used for the result.
                        var activereq = new ReadRequest();
                        activereq.StartBit = value.StartBit;
                        activereq.SetQuantity(Size(value.Target_Datatype) * value.Quantity);
                        activereq.ReadAddress = value.ReadAddress;
                        activereq.Tag = value.Tag;
                        this.activeRequest.Add(activereq);
                        this.ReadResults.AddResult(value);
                        bool isAvailable = false;
                        // The offset is the new read's position, which equals the request's
                        // position in the array.
                        this.ReadResults.GetReadItemResult(value.RequestKey, out isAvailable).SetOffset((this.activeRequest.Count - 1));
                    }
                    this.isOptimize = false;
                    this.isBuilt = true;                  
                }
            }
        }

        /// <summary>
        /// Returns the live result collection, whose contents are replaced on the next build.
        /// </summary>
        internal ReadResultCollection GetResults()
        {
            return this.ReadResults;
        }
        #endregion Internal Methods

        #region Private Methods
        /// <summary>
        /// Gives the byte width of each data type, used to size unoptimized reads. BOOLEAN, BYTE,
        /// STRING and unlisted types count 1, the 16-bit types 2, the 32-bit types and FLOAT 4, and
        /// the 64-bit types and DOUBLE 8.
        /// </summary>
        private int Size(eDataType type)
        {
            try
            {
                int TypeSize = 0;
                switch (type)
                {
                    case eDataType.PLC_BCD16:
                        TypeSize = 2;
                        break;
                    case eDataType.PLC_BCD32:
                        TypeSize = 4;
                        break;
                    case eDataType.BOOLEAN:
                        TypeSize = 1;
                        break;
                    case eDataType.BYTE:
                        TypeSize = 1;
                        break;
                    case eDataType.SHORT:
                    case eDataType.PLC_INT:
                        TypeSize = 2;
                        break;
                    case eDataType.INTEGER:
                    case eDataType.PLC_DINT:
                        TypeSize = 4;
                        break;
                    case eDataType.USHORT:
                    case eDataType.PLC_WORD:
                        TypeSize = 2;
                        break;
                    case eDataType.UINTEGER:
                    case eDataType.PLC_DWORD:
                        TypeSize = 4;
                        break;
                    case eDataType.FLOAT:
                        TypeSize = 4;
                        break;
                    case eDataType.LONG:
                    case eDataType.PLC_LINT:
                        TypeSize = 8;
                        break;
                    case eDataType.ULONG:
                    case eDataType.PLC_LWORD:
                        TypeSize = 8;
                        break;
                    case eDataType.DOUBLE:
                        TypeSize = 8;
                        break;
                    case eDataType.STRING:
                        TypeSize = 1;
                        break;
                    default:
                        TypeSize = 1;
                        break;
                }
                return TypeSize;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        #endregion Private Methods

    }
}

/// <summary>
/// Derives a 64-bit key from the executing assembly's name and public key token and from metadata
/// tokens of its own nested types, then caches it in scrambled form in one static TeaCipher object.
/// GetLicenseKey locks that object and decrypts the cached value. Only when the result is zero does
/// it hash the identity bytes into a new key and encrypt it back, so later calls reuse it. The
/// nested generator classes combine their results through IntScrambler into the single int that
/// GetLicenseKey mixes in. Both GetLicenseKey and the cipher methods refuse callers from other
/// assemblies or callers whose stack frame fails CheckCallerFrame.
/// </summary>
internal static class LicenseValidator2 {

    #region Fields

    /// <summary>
    /// Shared by every call. It is both the key cache and the lock object, so it must stay a single
    /// static instance.
    /// </summary>
    private static LicenseValidator2.TeaCipher cipher = new LicenseValidator2.TeaCipher();

    #endregion

    #region Methods

    #region Public Methods

    /// <summary>
    /// NoInlining keeps GetCallingAssembly and the fixed stack depth used by CheckCallerFrame
    /// pointing at the real caller; inlining would shift the frames.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static long GetLicenseKey() {
        // A caller from another assembly, or one rejected by the frame check, gets 0 without
        // touching the cache.
        if (System.Reflection.Assembly.GetCallingAssembly() != typeof(LicenseValidator2).Assembly || !IsTrustedCaller()) return 0L;
        ulong hash;
        System.Collections.Generic.List<byte> bytes;
        long key;
        byte[] publicKeyToken;
        int index;
        int typeToken;
        int generatorToken;
        System.Reflection.AssemblyName assemblyName;
        System.Reflection.Assembly assembly;
        int count;
        long result;
        LicenseValidator2.TeaCipher lockObject;

        // Holding the lock across decrypt, compute and encrypt stops two threads from computing
        // and storing at the same time; the finally block always releases it.
        System.Threading.Monitor.Enter(lockObject = LicenseValidator2.cipher);
        try {
            key = LicenseValidator2.cipher.Decrypt();
            // Zero means no key has been stored yet. The constructor encrypts zero as its initial
            // state. A nonzero value, including the value Decrypt returns when it rejects its
            // caller, is returned as is.
            if (key == 0L) {
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
                bytes = new System.Collections.Generic.List<byte>();
                try {
                    // If GetName throws, the name is rebuilt by parsing the assembly's full name
                    // string instead.
                    assemblyName = assembly.GetName();
                } catch {
                    assemblyName = new System.Reflection.AssemblyName(assembly.FullName);
                }
                publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token is treated like a missing one, so an assembly without a token
                // adds no token bytes.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                    publicKeyToken = null;
                if (publicKeyToken != null)
                    bytes.AddRange(publicKeyToken);
                // The simple name is added as UTF-16, two bytes per character.
                bytes.AddRange(System.Text.Encoding.Unicode.GetBytes(assemblyName.Name));
                // The result depends on metadata tokens, so adding, removing or reordering types
                // in the assembly can change the key.
                typeToken = LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2));
                generatorToken = LicenseValidator2.TokenGeneratorB.ComputeTokenB();
                // The two ints are interleaved byte by byte in the order top byte, low byte,
                // second byte, third byte. The order matters because the hash is order-sensitive.
                bytes.Add((byte)(typeToken >> 24));
                bytes.Add((byte)(generatorToken >> 24));
                bytes.Add((byte)typeToken);
                bytes.Add((byte)generatorToken);
                bytes.Add((byte)(typeToken >> 8));
                bytes.Add((byte)(generatorToken >> 8));
                bytes.Add((byte)(typeToken >> 16));
                bytes.Add((byte)(generatorToken >> 16));
                count = bytes.Count;
                hash = 0UL;
                // Each byte is added and then mixed by a shift-add and an xor-shift. For example,
                // a first byte 5 gives hash 5, then 5 + (5 << 20) = 0x500005, then 0x500005 ^
                // 0x500 = 0x500505. Each input byte is zeroed once it has been used.
                for (index = 0; index != count; index ++) {
                    hash += bytes[index];
                    hash += hash << 20;
                    hash ^= hash >> 12;
                    bytes[index] = 0x00;
                }
                // These final mixing steps run once, after all bytes, so the last bytes also
                // spread into the high bits.
                hash += hash << 6;
                hash ^= hash >> 22;
                hash += hash << 30;
                key = (long)hash;
                // A fixed mask is applied before caching, and the masked value is what callers
                // receive.
                key ^= 1756894943103849917L;
                // Storing the nonzero key makes the zero check fail on later calls, so the hash is
                // computed at most once while the stored value stays nonzero.
                LicenseValidator2.cipher.Encrypt(key);
            }
            result = key;
        } finally {
            System.Threading.Monitor.Exit(lockObject);
        }

        return result;
    }
    #endregion

    #region Non-Public Methods

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller() {
        // The whole decision is delegated to CheckCallerFrame.
        if (!LicenseValidator2.CheckCallerFrame())
            return false;
        return true;
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool CheckCallerFrame() {
        System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
        // Frame indexes count from here: 0 is CheckCallerFrame, 1 is IsTrustedCaller, 2 is the
        // method that asked, and 3 is that method's caller. Frame 3 is therefore the caller being
        // judged.
        System.Diagnostics.StackFrame frame = stackTrace.GetFrame(3);
        System.Reflection.MethodBase method = frame == null ? null : frame.GetMethod();
        System.Type declaringType = method == null ? null : method.DeclaringType;
        // A frame declared by RuntimeMethodHandle, an unknown frame or method, or a type from
        // another assembly all fail the check.
        if (declaringType == typeof(System.RuntimeMethodHandle))
            return false;
        if (declaringType == null)
            return false;
        if (declaringType.Assembly != typeof(LicenseValidator2).Assembly)
            return false;
        return true;
    }
    private static int GetMetadataToken(System.Type type) {
        return type.MetadataToken;
    }
    #endregion
    #endregion
    private sealed class TokenGeneratorA {
        
        #region Constructor

        public TokenGeneratorA() {
        }

        #endregion

        #region Methods

        #region Non-Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeTokenA() {
            // Calls TokenGeneratorC and TokenGeneratorD. The generators form a chain with no
            // cycle: B calls F, F calls A, A calls C and D, C calls D, D calls E, and E calls only
            // token lookups.
            return LicenseValidator2.IntScrambler.SubtractXorAdd(LicenseValidator2.IntScrambler.SubtractXorAdd(LicenseValidator2.TokenGeneratorC.ComputeTokenC(), LicenseValidator2.IntScrambler.XorWithDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorA)), LicenseValidator2.TokenGeneratorD.ComputeTokenD())), LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorF)));
        }
        #endregion

        #endregion
    }
    private sealed class TokenGeneratorB {
        
        #region Constructor

        public TokenGeneratorB() {
        }

        #endregion

        #region Methods

        #region Non-Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeTokenB() {
            // Entry point used by GetLicenseKey. Its value pulls in every other generator through
            // ComputeTokenF.
            return LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.IntScrambler.SubtractXorAdd(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorD)), LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorB)), LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorA)))), LicenseValidator2.TokenGeneratorF.ComputeTokenF());
        }
        #endregion

        #endregion
    }
    private sealed class TokenGeneratorC {
        
        #region Constructor

        public TokenGeneratorC() {
        }

        #endregion

        #region Methods

        #region Non-Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeTokenC() {
            unchecked {
                return LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.IntScrambler.XorWithDifference(LicenseValidator2.TokenGeneratorD.ComputeTokenD() ^ -~~-~-~-(-~~-527758448), LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorE))), LicenseValidator2.IntScrambler.SubtractXorAdd(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorB)) ^ LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorF)), ~-(-~~-(-~~-~1577676766))));
            }
        }
        #endregion

        #endregion
    }
    private sealed class TokenGeneratorD {
        
        #region Constructor

        public TokenGeneratorD() {
        }

        #endregion

        #region Methods

        #region Non-Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeTokenD() {
            return LicenseValidator2.IntScrambler.XorWithDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorC)), LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorE)) ^ LicenseValidator2.IntScrambler.SubtractXorAdd(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorD)), LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorF)), LicenseValidator2.TokenGeneratorE.ComputeTokenE())));
        }
        #endregion

        #endregion
    }
    private static class IntScrambler {

        #region Methods

        internal static int XorWithDifference(int left, int right) {
            // Subtraction binds tighter than xor, so this computes left ^ (right - constant).
            return left ^ right - unchecked(-~-~~-(-~~2063368868));
        }

        internal static int SubtractXorAdd(int left, int right) {
            // Parsed as (left - constant) ^ (right + constant).
            return unchecked(left - ~-~-(-~~-~-211249082) ^ right + ~-~-(-~-~~-~1369209894));
        }

        internal static int XorDifference(int left, int right) {
            // Parsed as left ^ ((right - constant) ^ (left - right)).
            return left ^ (right - ~unchecked(-~-~-(-~~-~736926024)) ^ left - right);
        }
        #endregion
    }
    private sealed class TokenGeneratorE {
        
        #region Constructor

        public TokenGeneratorE() {
        }

        #endregion

        #region Methods

        #region Non-Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeTokenE() {
            // Built only from metadata tokens and IntScrambler, so this is where the generator
            // chain ends.
            return LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorE)), LicenseValidator2.IntScrambler.XorWithDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorB)), LicenseValidator2.IntScrambler.SubtractXorAdd(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorD)), LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorC)), LicenseValidator2.IntScrambler.XorWithDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorA)), LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorF)))))));
        }
        #endregion

        #endregion
    }
    private sealed class TokenGeneratorF {
        
        #region Constructor

        public TokenGeneratorF() {
        }

        #endregion

        #region Methods

        #region Non-Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeTokenF() {
            unchecked {
                return LicenseValidator2.IntScrambler.XorWithDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorF)), LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.IntScrambler.SubtractXorAdd(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorA)), LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorB))), LicenseValidator2.IntScrambler.XorDifference(LicenseValidator2.GetMetadataToken(typeof(LicenseValidator2.TokenGeneratorC)) ^ -~~-~-(-~-~~2091266019), LicenseValidator2.TokenGeneratorA.ComputeTokenA())));
            }
        }
        #endregion

        #endregion
    }
    private sealed class TeaCipher {
        #region Constructor


        /// <summary>
        /// storedLow and storedHigh hold the two encrypted 32-bit halves of the cached value.
        /// </summary>
        private int storedLow;
        private int storedHigh;

        /// <summary>
        /// Encrypts zero as the initial state. GetLicenseKey treats a decrypted zero as no cached
        /// key.
        /// </summary>
        internal TeaCipher() {
            Encrypt(0L);
        }

        #endregion

        #region Methods

        #region Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal long Decrypt() {
            // A rejected caller gets a fixed nonzero value instead of the decrypted one.
            if (System.Reflection.Assembly.GetCallingAssembly() != typeof(LicenseValidator2.TeaCipher).Assembly)
                return 2918384L;
            if (!LicenseValidator2.IsTrustedCaller())
                return 2918384L;
            // Four fixed key words. The order of assignment does not matter, and the array is
            // cleared after the rounds.
            int[] keys = new int[4];
            keys[3] = 0x44444444;
            keys[1] = 0x22222222;
            keys[2] = 0x33333333;
            keys[0] = 0x11111111;
            int low = storedLow;
            int high = storedHigh;
            int sum;
            int clearIndex;
            int round;
            ulong combined;
            int delta = ~unchecked(-~-(-~~-~-~1640531523));
            sum = unchecked(-~~-(-~-~~957401313));
            // Reverses Encrypt's round order, undoing high before low in each of the 32 rounds
            // while sum steps backwards by delta.
            for (round = 0; round != 32; round++) {
                high -= ((low << 4) ^ (low >> 5)) + low ^ sum + keys[(sum >> 11) & 3];
                sum -= delta;
                low -= ((high << 4) ^ (high >> 5)) + high ^ sum + keys[sum & 3];
            }
            for (clearIndex = 0; clearIndex != 4; clearIndex++)
                keys[clearIndex] = 0;
            // The high half goes to the top 32 bits. Casting low to uint stops sign extension: a
            // low of -1 would otherwise set all 64 bits and overwrite high.
            combined = (ulong)high << 32;
            combined |= (uint)low;
            return (long)combined;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void Encrypt(long value) {
            if (System.Reflection.Assembly.GetCallingAssembly() != typeof(LicenseValidator2.TeaCipher).Assembly)
                return;
            if (!LicenseValidator2.IsTrustedCaller())
                return;
            int[] keys = new int[4];
            keys[1] = 0x22222222;
            keys[0] = 0x11111111;
            keys[2] = 0x33333333;
            keys[3] = 0x44444444;
            int low;
            int high;
            int sum;
            int clearIndex;
            int round;
            int delta = ~unchecked(-(-~~-~-~-~1640531523));
            // Splits the 64-bit value into its lower and upper 32 bits.
            low = (int)value;
            high = (int)(value >> 32);
            sum = 0;
            for (round = 0; round != 32; round++) {
                // Each round updates low from high, advances sum, then updates high from the new
                // low. The key word is picked by sum & 3 or by (sum >> 11) & 3.
                low += ((high << 4) ^ (high >> 5)) + high ^ sum + keys[sum & 3];
                sum += delta;
                high += ((low << 4) ^ (low >> 5)) + low ^ sum + keys[(sum >> 11) & 3];
            }
            for (clearIndex = 0; clearIndex != 4; clearIndex++)
                keys[clearIndex] = 0;
            // The halves are only written after all rounds, so an early return leaves the previous
            // cached value untouched.
            storedLow = low;
            storedHigh = high;
        }
        #endregion

        #endregion
    }
}

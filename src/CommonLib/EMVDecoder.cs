/*
 * Decodes EMV Terminal Verification Results (TVR) and Transaction Status Information (TSI) hex
 * strings into one readable line per set bit. A single shared instance fills four lookup tables
 * once in its constructor: long and short texts for TVR, and long and short texts for TSI.
 * DecodeTVR and DecodeTSI only choose a table and hand it to DecodeBits. DecodeBits parses the hex
 * into bytes, walks each set bit, builds a position key, and looks that key up in the chosen
 * table. The tables are only read after construction, so calls share no changing state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace Pinpad.CommonLib
{
    /// <summary>
    /// Bit-flag decoder for TVR and TSI values. Because the constructor is private, every caller
    /// goes through GetInstance.
    /// </summary>
    public class EMVDecoder
    {
        /// <summary>
        /// Lazily created shared instance. GetInstance assigns it inside the lock.
        /// </summary>
        static EMVDecoder _Instance = null;
        /// <summary>
        /// Returns the single instance and creates it on the first call. The null check is inside
        /// the lock, so two threads calling at the same moment cannot each build a separate set of
        /// tables.
        /// </summary>
        public static EMVDecoder GetInstance()
        {
            // Every caller takes the lock on the type object, including calls made after the
            // instance exists.
            lock (typeof(EMVDecoder))
            {
                if (_Instance == null)
                {
                    _Instance = new EMVDecoder();
                }
            }
            return _Instance;
        }
        /// <summary>
        /// Full-text TVR table. Each key is the 1-based byte position as two digits followed by the
        /// bit mask as two uppercase hex digits, so "0180" means byte 1, mask 0x80.
        /// </summary>
        Dictionary<string, string> psoDiccBandTVR = new Dictionary<string, string>();
        Dictionary<string, string> psoDiccBandTSI = new Dictionary<string, string>();
        /// <summary>
        /// The short-text tables use exactly the same keys as their long counterparts, so the two
        /// tables of a pair must stay in step when entries are added.
        /// </summary>
        Dictionary<string, string> psoDiccBandTVR_short = new Dictionary<string, string>();
        Dictionary<string, string> psoDiccBandTSI_short = new Dictionary<string, string>();

        /// <summary>
        /// Fills all four tables. Dictionary.Add throws on a repeated key, so each byte/mask pair
        /// may appear only once per table. TVR tables cover bytes 01 to 05 and TSI tables cover
        /// bytes 01 to 02, with eight masks each: 40 and 16 entries.
        /// </summary>
        EMVDecoder()
        {
            // The binary literal is converted to a byte and then to hex. For example, "10000000"
            // gives 128, which becomes "80", and the key becomes "0180". The bit pattern stays
            // visible in the source while the key matches what DecodeBits builds.
            psoDiccBandTVR.Add("01" + Convert.ToByte("10000000", 2).ToString("X2"), "Offline data authentication was not performed");
            psoDiccBandTVR.Add("01" + Convert.ToByte("01000000", 2).ToString("X2"), "SDA failed");
            psoDiccBandTVR.Add("01" + Convert.ToByte("00100000", 2).ToString("X2"), "ICC data missing");
            psoDiccBandTVR.Add("01" + Convert.ToByte("00010000", 2).ToString("X2"), "Card appears on terminal exception file 23");
            psoDiccBandTVR.Add("01" + Convert.ToByte("00001000", 2).ToString("X2"), "DDA failed");
            psoDiccBandTVR.Add("01" + Convert.ToByte("00000100", 2).ToString("X2"), "CDA failed");
            psoDiccBandTVR.Add("01" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("01" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            // Byte 2 entries use the prefix "02". Apart from that prefix, the masks repeat the
            // same eight patterns as byte 1.
            psoDiccBandTVR.Add("02" + Convert.ToByte("10000000", 2).ToString("X2"), "ICC and terminal have different application versions");
            psoDiccBandTVR.Add("02" + Convert.ToByte("01000000", 2).ToString("X2"), "Expired application");
            psoDiccBandTVR.Add("02" + Convert.ToByte("00100000", 2).ToString("X2"), "Application not yet effective");
            psoDiccBandTVR.Add("02" + Convert.ToByte("00010000", 2).ToString("X2"), "Requested service not allowed for card product");
            psoDiccBandTVR.Add("02" + Convert.ToByte("00001000", 2).ToString("X2"), "New card");
            psoDiccBandTVR.Add("02" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("02" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("02" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTVR.Add("03" + Convert.ToByte("10000000", 2).ToString("X2"), "Cardholder verification was not successful");
            psoDiccBandTVR.Add("03" + Convert.ToByte("01000000", 2).ToString("X2"), "Unrecognised CVM");
            psoDiccBandTVR.Add("03" + Convert.ToByte("00100000", 2).ToString("X2"), "PIN Try Limit exceeded");
            psoDiccBandTVR.Add("03" + Convert.ToByte("00010000", 2).ToString("X2"), "PIN entry required and PIN pad not present or not working");
            psoDiccBandTVR.Add("03" + Convert.ToByte("00001000", 2).ToString("X2"), "PIN entry required, PIN pad present, but PIN was not entered");
            psoDiccBandTVR.Add("03" + Convert.ToByte("00000100", 2).ToString("X2"), "Online PIN entered");
            psoDiccBandTVR.Add("03" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("03" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTVR.Add("04" + Convert.ToByte("10000000", 2).ToString("X2"), "Transaction exceeds floor limit");
            psoDiccBandTVR.Add("04" + Convert.ToByte("01000000", 2).ToString("X2"), "Lower consecutive offline limit exceeded");
            psoDiccBandTVR.Add("04" + Convert.ToByte("00100000", 2).ToString("X2"), "Upper consecutive offline limit exceeded");
            psoDiccBandTVR.Add("04" + Convert.ToByte("00010000", 2).ToString("X2"), "Transaction selected randomly for online processing");
            psoDiccBandTVR.Add("04" + Convert.ToByte("00001000", 2).ToString("X2"), "Merchant forced transaction online");
            psoDiccBandTVR.Add("04" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("04" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("04" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTVR.Add("05" + Convert.ToByte("10000000", 2).ToString("X2"), "Default TDOL used");
            psoDiccBandTVR.Add("05" + Convert.ToByte("01000000", 2).ToString("X2"), "Issuer authentication failed");
            psoDiccBandTVR.Add("05" + Convert.ToByte("00100000", 2).ToString("X2"), "Script processing failed before final GENERATE AC");
            psoDiccBandTVR.Add("05" + Convert.ToByte("00010000", 2).ToString("X2"), "Script processing failed after final GENERATE AC");
            psoDiccBandTVR.Add("05" + Convert.ToByte("00001000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("05" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("05" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR.Add("05" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            // TSI has its own table with the same key scheme. Only byte 1 has named meanings.
            psoDiccBandTSI.Add("01" + Convert.ToByte("10000000", 2).ToString("X2"), "Offline data authentication was performed");
            psoDiccBandTSI.Add("01" + Convert.ToByte("01000000", 2).ToString("X2"), "Cardholder verification was performed");
            psoDiccBandTSI.Add("01" + Convert.ToByte("00100000", 2).ToString("X2"), "Card risk management was performed");
            psoDiccBandTSI.Add("01" + Convert.ToByte("00010000", 2).ToString("X2"), "Issuer authentication was performed");
            psoDiccBandTSI.Add("01" + Convert.ToByte("00001000", 2).ToString("X2"), "Terminal risk management was performed");
            psoDiccBandTSI.Add("01" + Convert.ToByte("00000100", 2).ToString("X2"), "Script processing was performed");
            psoDiccBandTSI.Add("01" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("01" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            // Every mask of TSI byte 2 maps to the reserved text, so a set bit there still
            // produces a line instead of the not-found message.
            psoDiccBandTSI.Add("02" + Convert.ToByte("10000000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("02" + Convert.ToByte("01000000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("02" + Convert.ToByte("00100000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("02" + Convert.ToByte("00010000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("02" + Convert.ToByte("00001000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("02" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("02" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI.Add("02" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");


            // Abbreviated TVR texts, used when a caller asks for the short version.
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("10000000", 2).ToString("X2"), "Offline data auth not performed");
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("01000000", 2).ToString("X2"), "SDA failed");
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("00100000", 2).ToString("X2"), "ICC data missing");
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("00010000", 2).ToString("X2"), "Card on terminal excp file 23");
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("00001000", 2).ToString("X2"), "DDA failed");
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("00000100", 2).ToString("X2"), "CDA failed");
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("01" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTVR_short.Add("02" + Convert.ToByte("10000000", 2).ToString("X2"), "ICC and Term different App versions");
            psoDiccBandTVR_short.Add("02" + Convert.ToByte("01000000", 2).ToString("X2"), "Expired application");
            psoDiccBandTVR_short.Add("02" + Convert.ToByte("00100000", 2).ToString("X2"), "App not yet effective");
            psoDiccBandTVR_short.Add("02" + Convert.ToByte("00010000", 2).ToString("X2"), "Requested Svc not allowed");
            psoDiccBandTVR_short.Add("02" + Convert.ToByte("00001000", 2).ToString("X2"), "New card");
            psoDiccBandTVR_short.Add("02" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("02" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("02" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTVR_short.Add("03" + Convert.ToByte("10000000", 2).ToString("X2"), "CH verification was Unsuccessful");
            psoDiccBandTVR_short.Add("03" + Convert.ToByte("01000000", 2).ToString("X2"), "Unrecognised CVM");
            psoDiccBandTVR_short.Add("03" + Convert.ToByte("00100000", 2).ToString("X2"), "PIN Try Limit exceeded");
            psoDiccBandTVR_short.Add("03" + Convert.ToByte("00010000", 2).ToString("X2"), "PIN required.Pinpad not working");
            psoDiccBandTVR_short.Add("03" + Convert.ToByte("00001000", 2).ToString("X2"), "PIN required.PIN not entered");
            psoDiccBandTVR_short.Add("03" + Convert.ToByte("00000100", 2).ToString("X2"), "Online PIN entered");
            psoDiccBandTVR_short.Add("03" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("03" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTVR_short.Add("04" + Convert.ToByte("10000000", 2).ToString("X2"), "Tran exceeds floor limit");
            psoDiccBandTVR_short.Add("04" + Convert.ToByte("01000000", 2).ToString("X2"), "Lower cons offl limit exceeded");
            psoDiccBandTVR_short.Add("04" + Convert.ToByte("00100000", 2).ToString("X2"), "Upper cons offl limit exceeded");
            psoDiccBandTVR_short.Add("04" + Convert.ToByte("00010000", 2).ToString("X2"), "Transaction selected randomly for online processing");
            psoDiccBandTVR_short.Add("04" + Convert.ToByte("00001000", 2).ToString("X2"), "Merch forced online");
            psoDiccBandTVR_short.Add("04" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("04" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("04" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTVR_short.Add("05" + Convert.ToByte("10000000", 2).ToString("X2"), "Default TDOL used");
            psoDiccBandTVR_short.Add("05" + Convert.ToByte("01000000", 2).ToString("X2"), "Issuer Auth failed");
            psoDiccBandTVR_short.Add("05" + Convert.ToByte("00100000", 2).ToString("X2"), "Script proc failed BF GENAC");
            psoDiccBandTVR_short.Add("05" + Convert.ToByte("00010000", 2).ToString("X2"), "Script proc failed AF GENAC");
            psoDiccBandTVR_short.Add("05" + Convert.ToByte("00001000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("05" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("05" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTVR_short.Add("05" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            // Abbreviated TSI texts, keyed the same way as the full TSI table.
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("10000000", 2).ToString("X2"), "Offl Data Auth  performed");
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("01000000", 2).ToString("X2"), "CH verification performed");
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("00100000", 2).ToString("X2"), "Card Risk Mgmnt performed");
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("00010000", 2).ToString("X2"), "Issuer Auth performed");
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("00001000", 2).ToString("X2"), "Term Risk Mgmt performed");
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("00000100", 2).ToString("X2"), "Script Proc performed");
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("01" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

            psoDiccBandTSI_short.Add("02" + Convert.ToByte("10000000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("02" + Convert.ToByte("01000000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("02" + Convert.ToByte("00100000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("02" + Convert.ToByte("00010000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("02" + Convert.ToByte("00001000", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("02" + Convert.ToByte("00000100", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("02" + Convert.ToByte("00000010", 2).ToString("X2"), "Reserved for Future Use");
            psoDiccBandTSI_short.Add("02" + Convert.ToByte("00000001", 2).ToString("X2"), "Reserved for Future Use");

        }

        /// <summary>
        /// Converts the hex string to bytes, then emits one string per set bit. Bytes are processed
        /// in order and each byte from bit 8 down to bit 1. The result is null for an empty string
        /// and an empty array when no bit is set, for example "0000". The table decides only the
        /// text. Any set bit whose key is missing, such as any bit in a sixth TVR byte or a third
        /// TSI byte, still yields a line.
        /// </summary>
        string[] DecodeBits(string HexBytes, Dictionary<string, string> psoDicc, bool bShortVersion)
        {
            Byte[] bytes = null;
            // Only the empty string is handled here. A null string passes this test and fails when
            // its Length is read below.
            if (HexBytes != "")
            {
                // The array size is half the string length. With an odd length, for example "801",
                // the loop reaches i = 2, and Substring(2, 2) throws because only one character is
                // left.
                bytes = new Byte[HexBytes.Length / 2];
                int in_index = 0;
                string hexPair = "";
                // The string is read two characters at a time. Each pair becomes one byte, stored
                // in order through in_index.
                for (int i = 0; i < HexBytes.Length; i = i + 2)
                {
                    hexPair = HexBytes.Substring(i, 2);
                    // AllowHexSpecifier accepts both upper- and lower-case hex digits without a
                    // "0x" prefix. The empty-name culture is the invariant culture. The parsed
                    // value goes straight into the array slot.
                    if (!Byte.TryParse(hexPair, System.Globalization.NumberStyles.AllowHexSpecifier, new CultureInfo(""), out bytes[in_index]))
                    {
                        // A pair that is not valid hex, such as "G1", stops the decode. The
                        // message includes the pair, the whole input and the character offset i.
                        throw new Exception("Error Converting Hex Bytes to Byte[] : Offending Value[" + hexPair + "] from string [" + HexBytes + "] index:" + i);
                    }
                    in_index++;
                }
            }
            else
            {
                // An empty input returns null rather than an empty array, so callers must check
                // for null.
                return null;
            }


            // Collects the output lines. After the loops it is converted to a string array.
            ArrayList Resultado = new ArrayList();
            string Key = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                // Bits are walked from most to least significant, so output order per byte is bit
                // 8 down to bit 1. Bit numbers reported to the user are bit + 1. For example, mask
                // 0x80 is reported as "Bit 8".
                for (int bit = 7; bit >= 0; bit--)
                {

                    // 1 << bit produces the mask for the current bit, from 0x80 at bit 7 down to
                    // 0x01 at bit 0.
                    if ((bytes[i] & (1 << bit)) != 0)
                    {
                        // Builds the lookup key the constructor used. For the third byte (i = 2)
                        // with bit 5 set, "03" + "20" gives "0320", which the TVR table maps to
                        // "PIN Try Limit exceeded".
                        Key = (i + 1).ToString("00") + (1 << bit).ToString("X2");
                        if (psoDicc.ContainsKey(Key))
                        {
                            // The short layout leaves out the byte's hex value, so format index
                            // {2} is not used. For input "80" the short form gives "B1 b8>Offline
                            // data auth not performed", and the long form gives "Byte 1 (80), Bit
                            // 8 >> Offline data authentication was not performed".
                            if (bShortVersion)
                                Resultado.Add(string.Format("B{0} b{1}>{3}", i + 1, bit + 1, bytes[i].ToString("X2"), psoDicc[Key]));
                            else
                                Resultado.Add(string.Format("Byte {0} ({2}), Bit {1} >> {3}", i + 1, bit + 1, bytes[i].ToString("X2"), psoDicc[Key]));
                        }
                        else
                        {
                             // Fallback for a set bit with no table entry. It always uses the long
                             // layout, even when bShortVersion is true. The Spanish text says that
                             // no message definition was found for that byte and bit combination.
                             Resultado.Add(string.Format("Byte {0} ({2}), Bit {1} >> La definición del mensaje para la combinación del byte {0} y bit {1} no se encontró.", i + 1, bit + 1, bytes[i].ToString("X2")));

                        }
                    }
                }
            }
            // ToArray with typeof(string) builds a typed array from the ArrayList, so the cast to
            // string[] succeeds.
            return (string[])Resultado.ToArray(typeof(string));
        }
        /// <summary>
        /// Decodes a TVR value. The flag picks both the table and the output layout. Input is hex
        /// text, normally five bytes (ten characters), since the TVR tables define only bytes 1 to
        /// 5.
        /// </summary>
        public string[] DecodeTVR(string HexBytes,bool bShortVersion =false)
        {
            if (bShortVersion) return DecodeBits(HexBytes, psoDiccBandTVR_short, bShortVersion);
            else return DecodeBits(HexBytes, psoDiccBandTVR, bShortVersion);
        }
        /// <summary>
        /// Decodes a TSI value the same way as DecodeTVR. Only bytes 1 and 2 have entries, so bits
        /// set in any later byte produce the not-found message.
        /// </summary>
        public string[] DecodeTSI(string HexBytes, bool bShortVersion=false)
        {
            if (bShortVersion) return DecodeBits(HexBytes, psoDiccBandTSI_short, bShortVersion);
            else return DecodeBits(HexBytes, psoDiccBandTSI, bShortVersion);
        }

    }
}

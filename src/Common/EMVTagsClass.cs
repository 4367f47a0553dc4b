using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PinPad.Common
{
    /// <summary>
    /// Tag names and values are hex strings keyed by tag name; a name appears at most once.
    /// </summary>
    public class EMVTagsClass
    {
        //Accepting all the tags and values in hex string format and supporting in HEX string and CLRF string format
        public Dictionary<string, string> AllTags;

        public EMVTagsClass()
        {
            AllTags = new Dictionary<string, string>();
        }
        ~EMVTagsClass()
        {
            AllTags.Clear();
        }

        /// <summary>
        /// Returns false and sets TagValue to an empty string when the tag is absent. A null
        /// TagName throws from the dictionary.
        /// </summary>
        public bool GetTag(string TagName, ref string TagValue)
        {
            if (AllTags.ContainsKey(TagName))
            {
                TagValue = AllTags[TagName];
                return true;
            }
            else
            {
                TagValue = String.Empty;
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string for a missing tag, so missing and empty values look the same.
        /// </summary>
        public string GetTagValue(string TagName)
        {
            string TagValue = "";
            this.GetTag(TagName, ref TagValue);
            return TagValue;
        }

        /// <summary>
        /// Overwrites any existing value for the name and always returns true.
        /// </summary>
        public bool SetTag(string TagName, string TagValue)
        {
            AllTags[TagName] = TagValue;
            return true;
        }

        public bool RemoveTag(string TagName)
        {
            if (AllTags.ContainsKey(TagName))
            {
                AllTags.Remove(TagName);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Tags with empty values are skipped. The length field is the value's byte count (two hex
        /// characters to a byte) written as hex, e.g. value "000000001000" (6 bytes) gives "06".
        /// A count above 127 takes the long form: "81" and one byte, or above 255 "82" and two
        /// bytes. Output order follows dictionary enumeration.
        /// </summary>
        public string GetTLVHex()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> Tag in AllTags)
            {
                if (Tag.Value.Length > 0)
                {
                    int Length = Tag.Value.Length / 2;
                    sb.Append(Tag.Key);
                    sb.Append(Length > 255 ? "82" : Length > 127 ? "81" : "");
                    sb.Append(Convert.ToString(Length, 16).PadLeft(Length > 255 ? 4 : 2, '0'));
                    sb.Append(Tag.Value);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every pair of hex characters becomes one byte. An odd-length string makes the last
        /// Substring throw, and a non-hex character throws FormatException.
        /// </summary>
        public byte[] GetTLV()
        {
            string TLVString = this.GetTLVHex();
            byte[] ByteTLV = new byte[TLVString.Length / 2];
            for (int i = 0; i < TLVString.Length; i = i + 2)
                ByteTLV[i / 2] = Convert.ToByte(TLVString.Substring(i, 2), 16);
            return ByteTLV;
        }

        /// <summary>
        /// Despite the name, lines end with "\n" only, in "name=value" form, and empty values are
        /// skipped.
        /// </summary>
        public string GetTLVCRLF()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> Tag in AllTags)
            {
                if (Tag.Value.Length > 0)
                {
                    sb.Append(Tag.Key);
                    sb.Append("=");
                    sb.Append(Tag.Value);
                    sb.Append("\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Existing tags are cleared before parsing. Lines without exactly one '=' are dropped, so
        /// values that contain '=' are lost. Lines may end with "\r\n" or "\n", and a repeated name
        /// keeps its last value.
        /// </summary>
        public void LoadFromTLVCRLF(string CRLFString)
        {
            AllTags.Clear();
            string[] Lines = CRLFString.Split('\n');
            foreach (string Line in Lines)
            {
                string[] NameValue = Line.TrimEnd('\r').Split('=');
                if (NameValue.Length == 2)
                {
                    SetTag(NameValue[0], NameValue[1]);
                }
            }
        }

        public bool Clear()
        {
            AllTags.Clear();
            return true;
        }

    }
}

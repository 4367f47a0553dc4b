/*
 * Holds the card and transaction data one pin pad operation produces, together with an
 * EMVTagsClass for its EMV tags. The constructor calls Clear, so every string starts empty, every
 * flag false except SignatureRequired, and EMVTags is never null afterwards. Clear reuses an
 * existing EMVTags object and only empties it, so one instance can be reset and filled again
 * between transactions.
 */
namespace PinPad.Common
{
    public class PinpadDataClass
    {

        public double              Amount;
        public double              CashBackAmount;
        public string              Track2;
        public string              Track1;
        public string              CardHolderName;
        public string              CVV;
        public string              ServiceCode;
        public string              EntryMode;
        public string              ApplicationID;
        public string              Prefix;
        public string              ApplicationLabel;
        public string              ApplicationPreferredName;
        public string              PAN;
        public string              ExpirationDate;
        public string              PANSequenceNumber;
        public string              TVR;
        public string              TSI;
        public string              CID;
        public string              AuthRsp;
        public bool                SignatureRequired;
        public string              Last4;
        public bool                EMVTrans = false;
        public bool                ManualTrans = false;
        public bool                FallBackTrans = false;

        /// <summary>
        /// Field initializers run before the constructor body, so Clear sees null on its first call
        /// and creates the tag container; later calls take the else branch.
        /// </summary>
        public EMVTagsClass        EMVTags = null;

        public PinpadDataClass()
        {
            this.Clear();
        }
        public void Clear()
        {
            // Emptying the existing container instead of replacing it keeps any reference a caller
            // already holds to EMVTags pointing at the live tags.
            if (EMVTags == null)
            {
                EMVTags = new EMVTagsClass();
            }
            else
            {
                EMVTags.Clear();
            }

            Track2                   = "";
            Track1                   = "";
            CardHolderName           = "";
            CVV                      = "";
            ServiceCode              = "";
            EntryMode                = "";
            ApplicationID            = "";
            Prefix                   = "";
            ApplicationLabel         = "";
            ApplicationPreferredName = "";
            PAN                      = "";
            ExpirationDate           = "";
            PANSequenceNumber        = "";
            TVR                      = "";
            TSI                      = "";
            CID                      = "";
            AuthRsp                  = "";
            // A reset gives SignatureRequired true, not false. Amount and CashBackAmount are not
            // touched by Clear, so after a reset they still hold the previous transaction's values
            // (0 only on a new object).
            SignatureRequired        = true;
            Last4                    = "";
            EMVTrans = false;
            ManualTrans = false;
            FallBackTrans = false;
        }
    }
}

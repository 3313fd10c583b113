/*
 * Barcode symbology with no encoding; reading Encoded_Value always throws NotImplementedException.
 */
using System;

namespace BarcodeLib.Symbologies
{
    class Blank : BarcodeCommon, IBarcode
    {
        public string Encoded_Value
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }
}

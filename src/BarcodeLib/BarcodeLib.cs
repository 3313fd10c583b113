/*
 * Declares the barcode encoding type enum and an internal interface exposing an encoded value, the
 * raw input data and a list of error messages.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using MessagingToolkit.QRCode.Codec;
using MessagingToolkit.QRCode.Codec.Util;

namespace BarcodeLib
{
    #region Enums
    /// <summary>
    /// Specifies what encoding type to use
    /// </summary>
    public enum TYPE : int
    {
        UNSPECIFIED = 1
        ,CODE128C = 0
    };
    #endregion

    internal interface IBarcode
    {
        string Encoded_Value { get; }
        string RawData { get; }
        List<string> Errors { get; }
    }
}

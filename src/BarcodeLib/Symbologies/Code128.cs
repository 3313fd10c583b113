/*
 * Encodes an even-length string of digits in Code 128 set C. The constructor checks the input and
 * throws through Error. Encoded_Value then builds the module string from the start value, one
 * symbol per digit pair, a check symbol and a fixed closing module string.
 */
using System.Text;

namespace BarcodeLib.Symbologies
{
    /// <summary>Code 128 somente subconjunto C (pares de dígitos).</summary>
    class Code128 : BarcodeCommon, IBarcode
    {
        // Larguras barra/espaço (6 por valor, 0..105) da tabela Code 128.
        const string sLarguras = "212222222122222221121223121322131222122213122312132212221213221312231212112232122132122231113222123122123221223211221132221231213212223112312131311222321122321221312212322112322211212123212321232121111323131123131321112313132113132311211313231113231311112133112331132131113123113321133121313121211331231131213113213311213131311123311321331121312113312311332111314111221411431111111224111422121124121421141122141221112214112412122114122411142112142211241211221114413111241112134111111242121142121241114212124112124211411212421112421211212141214121412121111143111341131141114113114311411113411311113141114131311141411131211412211214211232";

        public Code128(string sDados)
        {
            RawData = sDados;
            foreach (char c in sDados)
                if (c < '0' || c > '9') Error("EC128-1: Somente dígitos são permitidos no Code 128C.");
            if (sDados.Length % 2 != 0) Error("EC128-2: O Code 128C exige quantidade par de dígitos.");
        }

        public string Encoded_Value
        {
            get
            {
                var oSb = new StringBuilder();
                int iSoma = 105;
                Simbolo(oSb, 105);
                for (int i = 0; i < RawData.Length; i += 2)
                {
                    int iValor = int.Parse(RawData.Substring(i, 2));
                    // Each pair is weighted by its position from 1, starting from 105. For "1234"
                    // that is 105 + 1·12 + 2·34 = 185, and 185 % 103 = 82 becomes the check
                    // symbol.
                    iSoma += (i / 2 + 1) * iValor;
                    Simbolo(oSb, iValor);
                }
                Simbolo(oSb, iSoma % 103);
                return oSb.Append("1100011101011").ToString();
            }
        }

        static void Simbolo(StringBuilder oSb, int iValor)
        {
            // Each value owns six width digits in the table. Even positions give bars ('1') and
            // odd positions give spaces ('0'), each repeated as many times as its width digit, so
            // a 3 at an even position appends "111".
            for (int j = 0; j < 6; j++)
                oSb.Append(j % 2 == 0 ? '1' : '0', sLarguras[iValor * 6 + j] - '0');
        }
    }
}

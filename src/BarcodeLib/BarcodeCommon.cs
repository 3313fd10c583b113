using System;
using System.Collections.Generic;

namespace BarcodeLib
{
    public abstract class BarcodeCommon
    {
        public string RawData { get; protected set; } = "";
        public List<string> Errors { get; } = new List<string>();

        /// <summary>Registra o erro em Errors e lança Exception com o mesmo texto.</summary>
        protected void Error(string sErro)
        {
            Errors.Add(sErro);
            throw new Exception(sErro);
        }
    }
}

// Stand-in for CytaLin's logger interface; the host program hands an implementation in.
using System;

namespace CytaLin.Commons.Interfaces
{
    public interface ICytaLin
    {
        void Error(string message, Exception exception);
    }
}

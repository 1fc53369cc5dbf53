/*
 * Callback signature for native library events, with two pointer-sized arguments.
 */
using System;

namespace RFIDLIB
{
    public delegate void RFIDLIB_EVENT_CALLBACK(UIntPtr wparam, UIntPtr lparam);
}

/*
 * Defines a cdecl signature so native code can report warning messages along with an integer
 * level.
 */
using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void RailWarningMessageCallbackFunction(int level, string msg);

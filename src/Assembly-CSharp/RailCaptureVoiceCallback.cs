/*
 * Defines a cdecl function-pointer signature, so native code can call back with each encoded
 * voice-capture buffer, its length, its format and a last-package flag.
 */
using rail;
using System;
using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void RailCaptureVoiceCallback(EnumRailVoiceCaptureFormat fmt, bool is_last_package, IntPtr encoded_buffer, uint encoded_length);

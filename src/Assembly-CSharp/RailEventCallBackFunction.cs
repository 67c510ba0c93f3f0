/*
 * Defines a handler that receives an event id and a raw native pointer to its data.
 */
using rail;
using System;

public delegate void RailEventCallBackFunction(RAILEventID event_id, IntPtr data);

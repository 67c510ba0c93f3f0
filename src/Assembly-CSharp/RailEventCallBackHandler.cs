/*
 * Defines a handler that receives an event id and its data as a managed EventBase object.
 */
using rail;

public delegate void RailEventCallBackHandler(RAILEventID event_id, EventBase data);

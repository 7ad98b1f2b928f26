/*
 * Enumerates download channels; tasks, helpers and channel components are grouped by value.
 */
using System;

[Serializable]
public enum WPDLChannel
{
    Common,
    VIDEO,
    MUSIC
}

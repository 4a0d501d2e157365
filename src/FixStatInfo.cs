/*
 * Holds a named stat with its lower and upper integer limits.
 */
using UnityEngine;

public class FixStatInfo
{
    public string StatName;
    public int StatMin;
    public int StatMax;

}

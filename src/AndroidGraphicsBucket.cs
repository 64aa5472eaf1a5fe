/*
 * Holds minimum hardware figures for one device tier. CanThisDeviceHandle returns true only when
 * the running device meets or exceeds all four, with each comparison inclusive.
 */
using System;
using UnityEngine;
[Serializable]
public class AndroidGraphicsBucket
{
    public int GraphicsMemorySize;
    public int SystemMemorySize;
    public int ProcessorCount;
    public int ShaderLevel;


    public bool CanThisDeviceHandle()
    {
        if(
            SystemInfo.graphicsMemorySize >= GraphicsMemorySize &&
            SystemInfo.systemMemorySize >= SystemMemorySize &&
            SystemInfo.processorCount >= ProcessorCount &&
            SystemInfo.graphicsShaderLevel >= ShaderLevel)
        {
            return true;
        }

        return false;
    }

}

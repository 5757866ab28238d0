/*
 * Picks a model-specific parser for a HID UPS by its product name and lists the supported models;
 * the Export attribute publishes it to System.Composition as an IUpsHidProcessor.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using HidSharp;
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.Interfaces.Interfaces;
using Lorlara.PowerAssist.GXTHidProcessor.Models;

namespace Lorlara.PowerAssist.GXTHidProcessor;

[Export(typeof(IUpsHidProcessor))]
public class GXTHidProcessor : IUpsHidProcessor
{
    public void RefineUpsInformation(UpsDeviceInformation information, HidDevice device)
    {
        // Only product names containing "GXT4" after trimming are handled.
        if (device.GetProductName().Trim().Contains("GXT4"))
        {
            Gxt4.RefineUpsInformation(information, device);
        }
        else
        {
            // Any other name throws, leaving the information unrefined.
            throw new ArgumentException("Unknown GXT Model");
        }
    }

    public List<string> GetModelList()
    {
        return new List<string>() { "Liebert GXT4" };
    }
}

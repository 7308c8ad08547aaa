/*
 * Wraps a list of purchase variants in an ExperimentalConfig and exposes whichever variant that
 * switch reports as Current.
 */
using System.Collections.Generic;
using Engine.Config;

public class IAPExperimentConfig
{
    public IAPExperimentConfig(List<IAPVariantConfig> purchaseSet)
    {
        Switch = new ExperimentalConfig<IAPVariantConfig>(purchaseSet);
    }

    public ExperimentalConfig<IAPVariantConfig> Switch { get; private set; }
    public IAPVariantConfig Current { get { return Switch.Current; } }
}

/*
 * Builds a WPF ResourceDictionary on first access of Resources and caches it in _resources. It
 * copies every entry of the Labels resource set for the current UI culture, then calls
 * Localization.LocalizeToMIVEZO, once per instance.
 */
using System.Windows;
using Lantavex.UI.Desktop;
using Csbehere.AddInInterfaces;

namespace Skola
{
    public class SkolaResources : IPluginResource
    {
        private ResourceDictionary _resources;
        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceDictionary();
                    // Passing true, true creates the set if it is not yet loaded and falls back to
                    // parent cultures, so a culture without its own resources still gets neutral
                    // labels.
                    System.Resources.ResourceSet resourceSet = Labels.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);

                    foreach (System.Collections.DictionaryEntry entry in resourceSet)
                    {
                        _resources.Add(entry.Key, entry.Value);
                    }

                    CSBeHereEFModel.Localization.LocalizeToMIVEZO();
                }

                return _resources;
            }
        }
    }
}

/*
 * Builds a ResourceDictionary whose Source is the given string parsed as a relative URI.
 */
using System;
using System.Windows;

namespace GeneralHelpers
{
    public static class ResourceHelper
    {
        public static ResourceDictionary ResourceLoader(string uriString)
        {
            Uri resourceLayer = new Uri(uriString, UriKind.Relative);
            return new ResourceDictionary() { Source = resourceLayer };
        }
    }
}

/*
 * Reads the two app settings that switch the search index on and name its node, and builds a NEST
 * client for that node; the handlers' IsTakeEs returns IsEnabled, and each handler call builds its
 * own client through CreateClient.
 */
using System;
using Core.Util;
using Nest;

namespace Dallanix.Elasticsearch
{
    /// <summary>The switch (setting "ElasticsearchEnabled") and node (setting "ElasticsearchUri") of the search index.</summary>
    public static class ElasticsearchSettings
    {
        public static bool IsEnabled()
        {
            // Case is ignored, so "True" also switches it on, and an empty or missing node setting
            // keeps it off.
            return string.Equals(ConfigurationManager.GetAppSetting("ElasticsearchEnabled"), "true", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(ConfigurationManager.GetAppSetting("ElasticsearchUri"));
        }

        public static ElasticClient CreateClient()
        {
            return new ElasticClient(new ConnectionSettings(new Uri(ConfigurationManager.GetAppSetting("ElasticsearchUri"))));
        }
    }
}

/*
 * Events about the settings: they were saved, or the setup of this installation is asked for.
 */
using Prism.Events;
using SettingsService.Interfaces;
using System;

namespace SettingsService.Events
{
    public class SettingsUpdatedEvent : PubSubEvent<SettingsUpdatedEventArgs>
    {
    }

    public class SettingsUpdatedEventArgs : EventArgs
    {
        public SettingsUpdatedEventArgs(ISettingsManager settings)
        {
            Settings = settings;
        }

        public ISettingsManager Settings { get; }
    }

    public class ShowSetupEvent : PubSubEvent<EventArgs>
    {
    }
}

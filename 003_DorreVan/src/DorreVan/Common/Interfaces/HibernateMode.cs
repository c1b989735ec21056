using System;

namespace DorreVan.Common.Interfaces
{
    /// <summary>
    /// What a screen gives up while it hibernates: its UI elements, its services, its bindings, or a mix.
    /// The names of one meaning share one value.
    /// </summary>
    [Flags]
    public enum HibernateMode
    {
        Visible = 0,
        ReadyForUser = 0,
        Active = 0,
        Wake = 0,
        UIElement = 1,
        DisableUIElement = 1,
        HibernateUIElementMode = 1,
        Visual = 1,
        Services = 2,
        DisableServices = 2,
        HibernateServiceMode = 2,
        Binding = 4,
        DisableBinding = 4,
        HibernateBindingMode = 4
    }
}

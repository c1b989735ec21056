namespace DorreVan.Common.Interfaces
{
    /// <summary>
    /// A screen that can give up its bindings, services or UI elements while it is not shown.
    /// </summary>
    public interface IHibernate
    {
        /// <summary>
        /// Gets or sets what the screen has given up; the awake value when nothing.
        /// </summary>
        /// <value>The hibernation mode.</value>
        HibernateMode Hibernation { get; set; }
    }
}

namespace DorreVan.PCHealthSecurity.Lib {

    /// <summary>
    /// Gives the pages of the pillar the one gadget factory of the pillar
    /// </summary>
    public static class PCHSFactory {
        private static readonly GadgetFactory gadgets = new GadgetFactory();

        /// <summary>
        /// The gadget factory of the pillar
        /// </summary>
        public static IGadgetFactory Gadgets {
            get { return gadgets; }
        }
    }
}

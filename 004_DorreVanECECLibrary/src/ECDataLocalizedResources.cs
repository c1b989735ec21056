namespace DorreVan.EC.ECLibrary {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;
using DorreVan.Common.Utility;

    
    
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [DebuggerNonUserCode()]
    public class ECDataLocalizedResources {
        
        private static ResourceManager resourceMan;
        
        private static CultureInfo resourceCulture;

        private static PillarContent tmpPillarContent = PillarContent.Current;

        internal ECDataLocalizedResources() {
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("DorreVan.ECenter.ECLibrary.ECDataLocalizedResources", typeof(ECDataLocalizedResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        

        public static string BackToCategories {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.BackToCategories");
            }
        }
        
        public static string BackToOffers {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.BackToOffers");
            }
        }

        public static string ChangeActionText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.ChangeActionText");
            }
        }

        public static string CollapseButtonText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.CollapseButtonText");
            }
        }
        
        public static string FilterOffers {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.FilterOffers");
            }
        }
        
        public static string FilterPreferences {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.FilterPreferences");
            }
        }
        
        public static string FilterPrograms {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.FilterPrograms");
            }
        }
        
        public static string FilterProgramsAndOffers {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.FilterProgramsAndOffers");
            }
        }

        public static string InstallActionText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.InstallActionText");
            }
        }
        
        public static string LaunchActionText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.LaunchActionText");
            }
        }
        
        public static string LinkActionText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.LinkActionText");
            }
        }
        
        public static string Loading {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.Loading");
            }
        }
        
        public static string GetConnectedFirst {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.GetConnectedFirst");
            }
        }

        public static string MediaActionText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.MediaActionText");
            }
        }
        
        public static string MoreButtonText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.MoreButtonText");
            }
        }
        
        public static string MovieLoadProblemText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.MovieLoadProblemText");
            }
        }

        public static string NewCategoryDescription {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.NewCategoryDescription");
            }
        }
        
        public static string NewCategoryTitle {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.NewCategoryTitle");
            }
        }
        
        public static string NewText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.NewText");
            }
        }
        
        public static string NoItemsToDisplay {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.NoItemsToDisplay");
            }
        }
        
        public static string OrphanCategoryDescription {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.OrphanCategoryDescription");
            }
        }
        
        public static string OrphanCategoryTitle {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.OrphanCategoryTitle");
            }
        }

        public static string OtherActionsText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.OtherActionsText");
            }
        }

        public static string RemoveActionText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.RemoveActionText");
            }
        }
        
        public static string ShowHiddenCategory {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.ShowHiddenCategory");
            }
        }
        
        public static string HideCategory {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.HideCategory");
            }
        }

        public static string UninstallActionText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.UninstallActionText");
            }
        }
        
        public static string WelcomeLaunchButton {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.WelcomeLaunchButton");
            }
        }
        
        public static string WelcomeText {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.WelcomeText");
            }
        }
        
        public static string WelcomeText2 {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.WelcomeText2");
            }
        }
        
        public static string WelcomeText3 {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.WelcomeText3");
            }
        }
        
        public static string WelcomeText4 {
            get {
                return tmpPillarContent.GetNodeValue("ECenter2.WelcomeText4");
            }
        }

    }
}

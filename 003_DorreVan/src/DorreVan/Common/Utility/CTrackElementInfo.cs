/*
 * Builds a Hashtable describing the element that a mouse button event hit, so a click can be
 * recorded. CreateTrackingData clears the single table the instance owns. It then records the
 * type, name and tag of the original source through SetElementData, followed by the routed event's
 * Source through SetRaiserEventData, and returns that same table. GetValueTAG turns every Tag into
 * text. Because the table is reused, a later call empties what an earlier caller still holds.
 */
namespace DorreVan.Common.Utility
{
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Xml;

    public class CTrackElementInfo
    {
        /// <summary>
        /// Reused by every CreateTrackingData call. Hashtable.Add throws on a duplicate key, so the
        /// Clear at the start of each call is what lets the same keys be added again.
        /// </summary>
        private Hashtable objTrackTable;
        /// <summary>
        /// Holds the outermost ancestor tag found by GetTAGFrameworkElement. CreateTrackingData
        /// resets it to null so a value from an earlier click does not carry over.
        /// </summary>
        private string parentStyleTagValue;

        public CTrackElementInfo()
        {
            this.objTrackTable = new Hashtable();
        }

        public Hashtable CreateTrackingData(object sender, MouseButtonEventArgs e)
        {
            this.parentStyleTagValue = null;
            this.objTrackTable.Clear();
            FrameworkElement objElement = null;
            Hyperlink objElementLink = null;
            // Only one local is set: when the source is a FrameworkElement the Hyperlink cast is
            // skipped. Any other source, such as a Run, returns the table empty.
            if (!(((objElement = e.OriginalSource as FrameworkElement) != null) || ((objElementLink = e.OriginalSource as Hyperlink) != null)))
            {
                return this.objTrackTable;
            }
            this.SetElementData(objElement, objElementLink);
            this.SetRaiserEventData(e);
            return this.objTrackTable;
        }

        /// <summary>
        /// Walks up Parent links recursively and overwrites the field whenever an ancestor has a
        /// non-null tag value, so the result is the tag of the highest such ancestor. Example: a
        /// Button in a StackPanel tagged A inside a Grid tagged B gives B. The walk stops at a null
        /// parent or one that is not a FrameworkElement. The result is read from the field rather
        /// than the recursive return, so with no tagged ancestor the field's prior value comes
        /// back.
        /// </summary>
        private string GetTAGFrameworkElement(object _obj_child_control)
        {
            string parentStyleTagValue;
            if (_obj_child_control == null)
            {
                return null;
            }
            FrameworkElement _framework_child_control = null;
            Hyperlink _hyper_link_child_control = null;
            if (!(((_framework_child_control = _obj_child_control as FrameworkElement) != null) || ((_hyper_link_child_control = _obj_child_control as Hyperlink) != null)))
            {
                return null;
            }
            FrameworkElement parent = (_framework_child_control != null) ? (_framework_child_control.Parent as FrameworkElement) : (_hyper_link_child_control.Parent as FrameworkElement);
            if ((parent != null) && ((parentStyleTagValue = this.GetValueTAG(parent.Tag)) != null))
            {
                this.parentStyleTagValue = parentStyleTagValue;
            }
            this.GetTAGFrameworkElement(parent);
            return this.parentStyleTagValue;
        }

        private string GetValueTAG(object _obj_tag_of_element)
        {
            string valueTAGValue = null;
            if (_obj_tag_of_element != null)
            {
                // An XmlElement tag is recognised by its text form and yields its InnerText. Every
                // other tag yields ToString, and a null tag yields null.
                if (_obj_tag_of_element.ToString().Contains("XmlElement"))
                {
                    valueTAGValue = ((XmlElement)_obj_tag_of_element).InnerText;
                }
                else
                {
                    valueTAGValue = _obj_tag_of_element.ToString();
                }
            }
            return valueTAGValue;
        }

        private void SetElementData(FrameworkElement objElement, Hyperlink objElementLink)
        {
            string str = (objElement != null) ? objElement.ToString() : objElementLink.ToString();
            // Keeps the last dot-separated part, so a Grid whose ToString is
            // System.Windows.Controls.Grid is recorded as Grid.
            string[] strArray = str.Split(new char[] { '.' });
            object tag = (objElement != null) ? objElement.Tag : objElementLink.Tag;
            this.objTrackTable.Add(TypeTrackInfo.ElementType.ToString(), strArray[strArray.Length - 1]);
            this.objTrackTable.Add(TypeTrackInfo.ElementCtrl.ToString(), (objElement != null) ? objElement.Name : objElementLink.Name);
            this.objTrackTable.Add(TypeTrackInfo.ElementName.ToString(), this.GetValueTAG(tag));
        }

        private void SetParentData(FrameworkElement objElement, Hyperlink objElementLink)
        {
            // The parent must itself be a FrameworkElement; otherwise none of the four parent keys
            // are added.
            FrameworkElement parent = (objElement != null) ? (objElement.Parent as FrameworkElement) : (objElementLink.Parent as FrameworkElement);
            if (parent != null)
            {
                this.objTrackTable.Add(TypeTrackInfo.ParentBaseType.ToString(), parent.GetType().BaseType.Name);
                this.objTrackTable.Add(TypeTrackInfo.ParentType.ToString(), parent.GetType().Name);
                this.objTrackTable.Add(TypeTrackInfo.ParentCtrl.ToString(), parent.Name);
                this.objTrackTable.Add(TypeTrackInfo.ParentName.ToString(), this.GetValueTAG(parent.Tag));
            }
        }

        private void SetRaiserEventData(MouseButtonEventArgs e)
        {
            FrameworkElement objElement = null;
            Hyperlink objElementLink = null;
            if (!(((objElement = e.Source as FrameworkElement) != null) || ((objElementLink = e.Source as Hyperlink) != null)))
            {
                return;
            }
            object tag = (objElement != null) ? objElement.Tag : objElementLink.Tag;
            this.objTrackTable.Add(TypeTrackInfo.RaiserEventName.ToString(), this.GetValueTAG(tag));
            string name = (objElement != null) ? objElement.Name : objElementLink.Name;
            this.objTrackTable.Add(TypeTrackInfo.RaiserEventCtrl.ToString(), name);
            // Stores both the source object and its Type, next to the short type name, so readers
            // get live references as well as text.
            this.objTrackTable.Add(TypeTrackInfo.RaiserEventObj.ToString(), e.Source);
            this.objTrackTable.Add(TypeTrackInfo.RaiserShrtEventType.ToString(), e.Source.GetType().Name);
            this.objTrackTable.Add(TypeTrackInfo.RaiserFullEventType.ToString(), e.Source.GetType());
        }

        private void SetTemplateParentData(FrameworkElement objElement, Hyperlink objElementLink)
        {
            // TemplatedParent is set only for elements created by a template; for any other
            // element no template keys are added.
            FrameworkElement templatedParent = (objElement != null) ? (objElement.TemplatedParent as FrameworkElement) : (objElementLink.TemplatedParent as FrameworkElement);
            if (templatedParent != null)
            {
                this.objTrackTable.Add(TypeTrackInfo.TmplParentBaseType.ToString(), templatedParent.GetType().BaseType.Name);
                this.objTrackTable.Add(TypeTrackInfo.TmplParentType.ToString(), templatedParent.GetType().Name);
                this.objTrackTable.Add(TypeTrackInfo.TmplParentCtrl.ToString(), templatedParent.Name);
                this.objTrackTable.Add(TypeTrackInfo.TmplParentName.ToString(), this.GetValueTAG(templatedParent.Tag));
            }
        }
    }
}

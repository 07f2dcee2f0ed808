/*
 * Orders the properties that a property grid shows for an expandable object by the PropertyOrder
 * attribute on each one. GetProperties pairs every property name with its order, sorts the pairs,
 * and returns the descriptor collection re-sorted by the resulting name sequence.
 */
namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using System.Collections;

    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection collection = TypeDescriptor.GetProperties(value, attributes);

            ArrayList orderedProperties = new ArrayList();
            foreach (PropertyDescriptor pd in collection)
            {
                Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attribute != null)
                {
                    PropertyOrderAttribute orderAttribute = (PropertyOrderAttribute)attribute;
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, orderAttribute.Order));
                }
                else
                {
                    // A property without PropertyOrder gets 0, the same as an explicit
                    // PropertyOrder(0).
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));
                }
            }

            // The ordering comes from PropertyOrderPair's own comparison.
            orderedProperties.Sort();

            ArrayList propertyNames = new ArrayList();
            foreach (PropertyOrderPair pair in orderedProperties)
            {
                propertyNames.Add(pair.Name);
            }

            // Every property name is in the array, so the collection follows exactly the order
            // sorted above.
            return collection.Sort((string[])propertyNames.ToArray(typeof(string)));
        }
    }

    /// <summary>
    /// Only properties may carry it; PropertySorter reads its number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        private int _order;

        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }

        public int Order
        {
            get { return _order; }
        }
    }
}

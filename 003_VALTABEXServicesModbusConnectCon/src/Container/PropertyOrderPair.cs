namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    public class PropertyOrderPair : System.IComparable
    {
        private int _order;
        private string _name;

        public string Name { get { return _name; } }

        public PropertyOrderPair(string name, int order)
        {
            _order = order;
            _name = name;
        }

        /// <summary>
        /// Sorts by order ascending. Equal orders fall back to comparing names, so pairs with the
        /// same order still sort in a fixed sequence.
        /// </summary>
        public int CompareTo(object obj)
        {
            int altOrder = ((PropertyOrderPair)obj)._order;
            if (altOrder == _order)
            {
                var altName = ((PropertyOrderPair)obj)._name;
                return string.Compare(_name, altName);
            }
            else if (altOrder > _order)
                return -1;
            else
                return 1;
        }
    }
}

/*
 * Holds two plain int properties, len and val, each backed by a field.
 */
namespace TileEditor
{
    struct BitString
    {
        private int _lenVal;
        private int _valVal;

        public int len { get { return _lenVal; } set { _lenVal = value; } }
        public int val { get { return _valVal; } set { _valVal = value; } }
    }
}

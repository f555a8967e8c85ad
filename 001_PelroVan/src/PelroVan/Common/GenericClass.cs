/*
 * Holds one to four typed values in TData, UData, VData and WData. Each arity derives from the one
 * before, so a GenericClass<T, U, V, W> can be passed wherever a GenericClass<T> or
 * GenericClass<T, U> is expected. Its constructors hand the leading values down the base chain,
 * and the parameterless constructors leave every slot at its type's default.
 */
namespace Pelrovan.Common
{
    public class GenericClass<T>
    {
        private T _tData;
        public T TData
        {
            get { return _tData; }
            set { _tData = value; }
        }

        public GenericClass()
        {

        }

        public GenericClass(T TData)
        {
            // The parameter has the same name as the property, so this assignment reads the
            // argument rather than the property.
            _tData = TData;
        }

    }

    public class GenericClass<T, U> : GenericClass<T>
    {
        private U _uData;
        public U UData
        {
            get { return _uData; }
            set { _uData = value; }
        }

        public GenericClass()
        {

        }

        public GenericClass(T TData, U UData)
            : base(TData)
        {
            _uData = UData;
        }
    }

    public class GenericClass<T, U, V> : GenericClass<T, U>
    {
        private V _vData;
        public V VData
        {
            get { return _vData; }
            set { _vData = value; }
        }

        public GenericClass()
        {

        }

        public GenericClass(T TData, U UData, V VData)
            : base(TData, UData)
        {
            _vData = VData;
        }
    }

    public class GenericClass<T, U, V, W> : GenericClass<T, U, V>
    {
        private W _wData;
        public W WData
        {
            get { return _wData; }
            set { _wData = value; }
        }

        public GenericClass()
        {

        }

        public GenericClass(T TData, U UData, V VData, W WData)
            : base(TData, UData, VData)
        {
            _wData = WData;
        }
    }

}

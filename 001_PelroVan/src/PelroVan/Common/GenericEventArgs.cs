/*
 * EventArgs carrying one typed value in Data, which handlers can also replace because the property
 * is settable.
 */
using System;

namespace Pelrovan.Common
{
    public class GenericEventArgs<T> : System.EventArgs
    {
        private T m_data;

        public T Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public GenericEventArgs(T data)
        {
            m_data = data;
        }
    }
}

using System;
using System.Collections.Generic;
using Pelrovan.Common.Collections;

namespace Pelrovan.Common.Interop
{
    /// <summary>
    /// Centralized service for managing add-ins in PelroVan.
    /// </summary>
    public class AddInManager
    {
        private static AddInManager m_addinManager;

        SolutionContext _solutionContext;

        /// <summary>
        /// List of cached AddIns.
        /// </summary>
        NotifierList<IAddIn> m_addIns;

        public static AddInManager Instance
        {
            get
            {
                if (m_addinManager == null)
                {
                    m_addinManager = new AddInManager();
                }

                return m_addinManager;
            }
        }

        /// <summary>
        /// Initiates the add-in manager for the currently executing AppDomain.
        /// </summary>
        public static void InitializeForAppDomain()
        {
            if (m_addinManager == null)
            {
                m_addinManager = new AddInManager();
            }
        }

        public SolutionContext SolutionContext
        {
            get { return _solutionContext; }
            set { _solutionContext = value; }
        }


        /// <summary>
        /// Gets a collection of add-ins that is known to the PelroVan runtime. 
        /// </summary>
        public NotifierList<IAddIn> AddIns
        {
            get { return m_addIns; }
            set { m_addIns = value; }
        }

        protected AddInManager()
        {
            m_addIns = new NotifierList<IAddIn>();
        }
        
    }
}

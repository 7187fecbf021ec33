/*
 * Holds one shared manager through which listeners subscribe to project activation and
 * deactivation notices. Subscriptions live in two private delegate fields, added and removed
 * through custom event accessors. Code in the same assembly raises each notice through an internal
 * Fire method, which calls every subscriber with the manager as sender.
 */
using System;
using System.Collections.Generic;

namespace AceMgdUtils
{
  public delegate void ProjectSetActiveEventHandler(object sender, EventArgs e);
  public delegate void ProjectDeactivatedEventHandler(object sender, EventArgs e);

  public class AceMgProjectManager
  {
    private ProjectSetActiveEventHandler m_pProjectActivatedEvent;
    private ProjectDeactivatedEventHandler m_pProjectDeactivatedEvent;

    /// <summary>
    /// The constructor is private, so GetInstance is the only way to get an instance.
    /// </summary>
    private AceMgProjectManager()
    {
    }
    private static AceMgProjectManager m_pInstance;
	  public static AceMgProjectManager GetInstance()
		{
			// The object is created on the first call, and later calls return it again, so all
			// subscribers share one handler list.
			if (null == m_pInstance)
			{
        // instantiate for the first time
				m_pInstance = new AceMgProjectManager();
			}
      // return the instance
			return m_pInstance;
		}

    public event ProjectSetActiveEventHandler OnProjectActivated
    {
      add
      {
        // When the field is null, Combine returns just the new handler.
        m_pProjectActivatedEvent = (ProjectSetActiveEventHandler)Delegate.Combine(m_pProjectActivatedEvent, value);
      }
      remove
      {
        // Removing the last handler leaves the field null.
        m_pProjectActivatedEvent = (ProjectSetActiveEventHandler)Delegate.Remove(m_pProjectActivatedEvent, value);
      }
    }
    public event ProjectDeactivatedEventHandler OnProjectDeactivated
    {
      add
      {
        m_pProjectDeactivatedEvent = (ProjectDeactivatedEventHandler)Delegate.Combine(m_pProjectDeactivatedEvent, value);
      }
      remove
      {
        m_pProjectDeactivatedEvent = (ProjectDeactivatedEventHandler)Delegate.Remove(m_pProjectDeactivatedEvent, value);
      }
    }

    internal void FireOnProjectActivated(EventArgs e)
    {
      // With no subscribers the field is null, so the call is skipped to avoid a
      // NullReferenceException.
      if (null != m_pProjectActivatedEvent)
      {
        m_pProjectActivatedEvent(this, e);
      }
    }

    internal void FireOnProjectDeactivated(EventArgs e)
    {
      if (null != m_pProjectDeactivatedEvent)
      {
        m_pProjectDeactivatedEvent(this, e);
      }
    }
  }
}

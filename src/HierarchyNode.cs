/*
 * Shows an object graph as a lazily filled WPF tree. Each node finds its target's children by
 * reflection, through a "Children" or "Items" list or else a "Content" or "Child" value. It labels
 * itself and adds a placeholder item so the expander appears. On first expansion the placeholder
 * is replaced by child nodes built the same way, so the tree grows one level at a time. Dispose
 * walks the built nodes and detaches their handlers.
 */
using System;
using System.Windows;
using System.Collections;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Media.Media3D;

namespace XamlView {
  // A node in the visual DOM tree view. It represents a UIElement object and has child node
  // showing the UIElement's children if any.
  internal class HierarchyNode : TreeViewItem, IDisposable { 
    private ViewWindow      m_wndOwner;
    private object          m_objTarget;            // an UIElement object
    private IList           m_listTargetChildren;   // list of the target's children
    private object          m_objTargetChild;       // the target's single child
    private bool            m_bExpandedOnce;        // HierarchyNode has expanded at least once

    /// <summary>
    /// Both child fields must be set before AddDummyChildNode, which reads them to decide whether
    /// to show an expander.
    /// </summary>
    internal HierarchyNode(ViewWindow wndOwner, object NodeTarget, bool IsRoot) {
      m_wndOwner = wndOwner;
      m_objTarget = NodeTarget;
      m_listTargetChildren = GetTargetChildren();
      m_objTargetChild = GetTargetSingleChild();
      m_bExpandedOnce = false;
      Header = GetNodeText();

      if (IsRoot) {
        // starts from the root, show all children from now
        AddDummyChildNode();
        // AddRealChildNodes does nothing on an empty item list, so the root adds the placeholder
        // first and then swaps it for real children at once.
        AddRealChildNodes();
        m_bExpandedOnce = true; // no further Expanded event
      } else {
        AddDummyChildNode();
      }

      Expanded += new RoutedEventHandler(OnExpanded);
    }

    void IDisposable.Dispose() {
      // Placeholder items are plain TreeViewItems and are skipped, while each HierarchyNode child
      // disposes its own items in turn.
      foreach (TreeViewItem child in this.Items) {
        if (child is IDisposable) {
          IDisposable p = (IDisposable)child;
          p.Dispose();
        }
      }
      Expanded -= new RoutedEventHandler(OnExpanded);
    }

    public string Text {
      get {
        return Header.ToString();
      }
    }

    public object Target {
      get {
        return m_objTarget;
      }
    }

    private string GetNodeText() {
      // The owner's lookup result wins. If it is empty, the fallback chain is the input element's
      // Name, then the first of the Name, Key, ID and Text properties that exists, even if its
      // value is empty.
      string idString = m_wndOwner.LookupNameForElement(m_objTarget);
      if (idString.Length == 0) {
        Type tx = m_objTarget.GetType();
        if (m_objTarget is IFrameworkInputElement) {
          IFrameworkInputElement frm = (IFrameworkInputElement)m_objTarget;
          idString = frm.Name;
        } else {
          // A null value gives "", and a value that is not a string gives its text.
          PropertyInfo prop = tx.GetProperty("Name");
          if (prop != null) {
            idString = Convert.ToString(prop.GetValue(m_objTarget, null));
          } else {
            prop = tx.GetProperty("Key");
            if (prop != null) {
              idString = Convert.ToString(prop.GetValue(m_objTarget, null));
            } else {
              prop = tx.GetProperty("ID");
              if (prop != null) {
                idString = Convert.ToString(prop.GetValue(m_objTarget, null));
              } else {
                prop = tx.GetProperty("Text");
                if (prop != null) {
                  idString  = Convert.ToString(prop.GetValue(m_objTarget, null));
                }
              }
            }
          }
        }
      }
      // Only the text after the last dot is kept, so a ToString of "System.Windows.Controls.Grid"
      // with id "main" gives "<Grid> main".
      string className = m_objTarget.ToString();
      int ix = className.LastIndexOf(".");
      if (ix > -1) {
        className = className.Substring(ix + 1);
      }
      className = @"<" + className + @">";
      if (idString.Length > 0) {
        return className + " " + idString;
      } else {
        return className;  
      }
    }

    private void AddDummyChildNode() {
      // The placeholder makes Items.Count nonzero, which AddRealChildNodes later takes as the sign
      // that children exist.
      if (m_objTargetChild != null || (m_listTargetChildren != null && m_listTargetChildren.Count > 0)) {
        // prepare flags to show expansion indicator
        Items.Add(new TreeViewItem());
      }
    }

    private void AddRealChildNodes() {
      if (Items.Count > 0) {
        Items.Clear();

        // recursive call
        if (m_listTargetChildren != null && m_listTargetChildren.Count > 0) {
          foreach (object child in m_listTargetChildren) {
            if (child is ScreenSpaceLines3D) continue; // ignore this type
            HierarchyNode childNode = new HierarchyNode(m_wndOwner, child, false);
            Items.Add(childNode);
          }
        } else if (m_objTargetChild != null  && !(m_objTargetChild is ScreenSpaceLines3D)) {
          HierarchyNode childNode = new HierarchyNode(m_wndOwner, m_objTargetChild, false);
          Items.Add(childNode);
        }
      }
    }

    private IList GetTargetChildren() {
      Type tx = m_objTarget.GetType();
      // A property is used only if its value is an IList; otherwise the next name is tried, and
      // null means no list.
      PropertyInfo children = tx.GetProperty("Children");
      if (children != null) {
        object oChildren = children.GetValue(m_objTarget, null);
        if (oChildren != null && oChildren is IList) {
          return (IList)oChildren;
        }
      }
      children = tx.GetProperty("Items");
      if (children != null) {
        object oChildren = children.GetValue(m_objTarget, null);
        if (oChildren != null && oChildren is IList) {
          return (IList)oChildren;
        }
      }
      return null;
    }

    private object GetTargetSingleChild() {
      Type tx = m_objTarget.GetType();
      PropertyInfo child = tx.GetProperty("Content");      
      if (child != null) {
        return child.GetValue(m_objTarget, null);
      } else {
        child = tx.GetProperty("Child");
        if (child != null) {
          return child.GetValue(m_objTarget, null);
        }
      }
      return null;
    }

    private void OnExpanded(object Sender, RoutedEventArgs args) {
      // Expanded is a bubbling routed event, so expanding a child also reaches this handler; the
      // flag limits population to the first time.
      if (m_bExpandedOnce) {
        return;
      }
      m_bExpandedOnce = true;
      AddRealChildNodes();
    }
  }
}

/*
 * Lists and shows everything that relates to a topic, matching the topic as a case-insensitive
 * substring. GetApropos collects defined global variables whose name or documentation contains the
 * topic. It then adds visible types from every loaded assembly whose name contains it, binding
 * each such type to an undefined global variable of the same name as a side effect. ShowApropos
 * passes the name-sorted list to the inspector through ResultDisplay.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace Meta {
  public class Apropos {
    public static bool IsApropos(GlobalVariable v, string topic) {
      return v.definedP && (IsApropos(v.name.name, topic) || IsApropos(v.documentation, topic));
    }

    public static bool IsApropos(string info, string topic) {
      if (info == null)
	return false;
      // Tries every start position where the topic still fits: for info "Foo" and topic "oo", i
      // takes 0 and 1 and matches at 1. An empty topic matches any non-null info.
      for (int i = 0; i <= info.Length - topic.Length; i++) {
	for (int j = 0; j < topic.Length; j++) {
	  char a = topic[j];
	  char b = info[i + j];
	  if (char.ToLower(a) != char.ToLower(b))
	    goto continuing;
	}
	return true;
      continuing:
	;
      }
      return false;
    }

    // We also want to see .NET types and static properties and methods in our apropos list.

    public static System.Collections.ArrayList GetApropos(string topic) {

      System.Collections.ArrayList a = new System.Collections.ArrayList();

      foreach (DictionaryEntry de in Parser.globalEnvironment) {
	object v = de.Value;
	if (v is GlobalVariable) {
	  GlobalVariable gv = (GlobalVariable)v;
	  if (IsApropos(gv, topic))
	    a.Add(gv);
	}
      }
      Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach (Assembly assembly in assemblies) {
	Type[] types = assembly.GetTypes();
	foreach (Type type in types)
	  if (IsApropos(type.Name, topic) && Utilities.IsVisible(type)) {
	    // Create a variable without setting its value, and let the value be the Type.
	    // Do this only if such a variable doesn't already exists.
	    GlobalVariable v = (GlobalVariable)Parser.defaultParser.Parse(Symbol.Intern(type.Name));
	    // A variable that is already defined keeps its value and is not added here.
	    if (!v.definedP) {
	      v.SetValueB(type);
	      a.Add(v);
	    }
	  }
      }
      // Names are compared ignoring case, so "abc" sorts before "Bcd".
      a.Sort(VarComparer.Compare);
      return a;
    }

    class VarComparer : IComparer {
      public static VarComparer Compare = new VarComparer();

      int IComparer.Compare(object var1, object var2) {
	return string.Compare(((GlobalVariable)var1).name.name,
			      ((GlobalVariable)var2).name.name, true);
      }
    }    

    public static void ShowApropos(string topic) {
      Inspector.Inspect(new ResultDisplay(topic, GetApropos(topic)));
    }

    class ResultDisplay : IInspectable {
      ArrayList vars;
      string topic;
      public ResultDisplay(string topic, ArrayList vars) {
	this.topic = topic;
	this.vars = vars;
      }

      string IInspectable.InspectorName() {
	return "Apropos \"" + topic + "\"";
      }

      InspectorField[] IInspectable.RenderForInspection() {
	InspectorField[] f = new InspectorField[vars.Count];
	for (int i = 0; i < vars.Count; i++) {
           GlobalVariable v = (GlobalVariable)vars[i];
           f[i] = new InspectorField(v.name.name, 
				     v.value,
				     (v.documentation == null) ? "" : v.documentation);
	}
	return f;
      }
    }
  }
}

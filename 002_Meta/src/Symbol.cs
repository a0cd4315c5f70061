using System.Collections;

namespace Meta
{
	/// <summary>
	/// The data type of symbols; provides an interned symbol table.
	/// </summary>
	public class Symbol 
	{ 
		/// <summary>The name of the symbol</summary>
		public string name;
		/// <summary>
		/// The plainified name of the symbol.  The reason for having two
		/// name fields is that when a symbol named "foo" first appears
		/// in a program, it might be printed as "foo", but after the user
		/// defines an alias for it (by changing the way it is printed),
		/// it will be printed as the alias.  This alias is the string
		/// that goes in the "name" field, and the "plainName" holds the
		/// original.  If the user later defines another alias, it will
		/// replace the "name", but the plainName will be preserved.
		/// This ensures consistent printing so Meta code is shareable.
		/// </summary>
		public string plainName;

		/// <summary>Create a symbol with a specific canonical string</summary>
		public Symbol(string nameArg, string plainNameArg)
		{
			name = nameArg; 
			plainName = plainNameArg;
		}

		//Symbols!  To save comparison time, symbols are internalized via a hash table and compared with eq?
		private static Hashtable symbolTable = new Hashtable();

		/// <summary>The canonical symbol with a given name is stored in the symtab.
		/// Add a new name, merely an synonym, for the canonical symbol.
		/// </summary>
		public static void AddSynonym(string oldName, string newName)
		{ symbolTable[newName] = Symbol.Intern(oldName); }

		/// <summary>The canonical symbol with a given name is stored in the symtab,
		/// and its 'name' will be the first synonym that was used.  Update the
		/// name to a new string, erasing the effect of any other changes.  A
		/// record of the old name is not saved!  It's deleted!  The canonical
		/// symbol will then be named the name given.
		/// </summary>
		public static void Rename(string oldName, string newName)
		{
		  // Intern creates the symbol if oldName was never seen, so renaming an unused name still
		  // yields a live symbol.
		  Symbol s = Symbol.Intern(oldName);
		  // The old name stays in the table too, so both spellings read back as the same symbol
		  // object.
		  symbolTable[newName] = s;
		  s.name = newName;
		}

		/// <summary>
		/// Returns null when the name was never interned; unlike Intern it never adds an entry.
		/// </summary>
		public static Symbol MaybeIntern(string name) 
		{ return (Symbol) symbolTable[name]; }

		public static Symbol Intern(string name)
		{
		  // Symbols are compared by reference, so every lookup of one name must return the same
		  // object.
		  Symbol s = (Symbol) symbolTable[name];
		  if (s==null)
		  {
			  // A fresh symbol prints as its own name until Rename changes name; plainName keeps
			  // the first spelling.
			  Symbol ss = new Symbol(name, name);
			  symbolTable[name] = ss;
			  return ss;
		  }
		  return s;
		}
		#region "symbol table consts"

		/// <summary>
		/// These static fields intern at type initialization, so the renames in TopLevel's static
		/// constructor find these same objects and change how they print.
		/// </summary>
		public static Symbol assignmentArrow = Symbol.Intern("<-");
		public static Symbol lambdaArrow = Symbol.Intern("->");
		public static Symbol sAnd = Symbol.Intern("and");
		public static Symbol sBegin = Symbol.Intern("begin");
		public static Symbol sBody = Symbol.Intern("body");
		public static Symbol sColon = Symbol.Intern(":");
		public static object sDefine = Symbol.Intern("define");
		public static object sIf = Symbol.Intern("if");
		public static object sMember = Symbol.Intern("member");
		public static Symbol sNot = Symbol.Intern("not");
		public static Symbol sOr = Symbol.Intern("or");
		public static object sQuote = Symbol.Intern("quote");
		public static Symbol sWhile = Symbol.Intern("while");
		public static Symbol sWith = Symbol.Intern("with");
		public static Symbol sWithStar = Symbol.Intern("with*");

		#endregion
	}
}

/*
 * Looks up process command-line arguments by name, comparing lowercased forms so matching ignores
 * case. Every lookup re-reads the arguments from Environment, and a flag's value is the token
 * right after it. The single-value readers stop at the first usable match, while the iterators
 * yield the value after every match, which the enum reader then maps onto enum members.
 */
using System.Collections.Generic;
using System;


namespace GalviDex{
public static class CommandLine
{
    static string[] GetArgs(){
        return Environment.GetCommandLineArgs();
    }

    public static bool HasArg(string argname){
        argname = argname.ToLower(); 
        string[] args = GetArgs();
        if(args == null){
            return false;
        }
        foreach(string arg in args)
        {
            if(arg.ToLower() == argname){
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the value exactly as typed, without lowercasing. For example, with args [game,
    /// -Port, 7777], the name "-port" gives "7777". A match that is the final token is skipped, so
    /// the default is returned.
    /// </summary>
    public static string GetArg(string argname, string def = ""){
        argname = argname.ToLower(); 
        string[] args = GetArgs();
        if(args == null){
            return def;
        }
        for(int i =0; i < args.Length; i++){
            if(args[i].ToLower() == argname){
                if(i < (args.Length - 1)){
                    return args[i+1];
                }
            }
        }
        return def;
    }

    /// <summary>
    /// Passes def.ToString() as the fallback so a missing arg parses back to def. A value such as
    /// "abc" fails TryParse and also gives def.
    /// </summary>
    public static int GetArgInt(string argname, int def = 0){
        int result = def;
        if (int.TryParse(GetArg(argname, def.ToString()), out result))
        {
            return result;
        }
        return def;
    }

    /// <summary>
    /// Runs lazily, so the arguments are read only when enumeration starts. For example, "-mode a
    /// -mode b" yields "a" and then "b".
    /// </summary>
    public static IEnumerable<string> GetAllArgs(string argname){
        argname = argname.ToLower(); 
        string[] args = GetArgs();
        if(args == null){
            yield break;
        }
        for(int i =0; i < args.Length; i++){
            if(args[i].ToLower() == argname){
                if(i < (args.Length - 1)){
                    yield return args[i+1];
                }
            }
        }
        
    }

    /// <summary>
    /// Compares each value to enum member names ignoring case. An unmatched value throws partway
    /// through, after earlier matches were already yielded. Because this is an iterator, the IsEnum
    /// check also waits until enumeration begins.
    /// </summary>
    public static IEnumerable<T> GetAllEnumArgs<T>(string argname) where T : struct, IConvertible {
            if(!typeof(T).IsEnum) {
                   throw new ArgumentException("T must be an enum");
            }

          var enumValues = Enum.GetValues(typeof(T));

         foreach(string val in CommandLine.GetAllArgs(argname)) {
            string lowerVal = val.ToLower();
            bool found = false;
            foreach(object enumVal in enumValues) {
                 if(enumVal.ToString().ToLower() == lowerVal) {
                      found = true;
                      yield return (T)enumVal;
                    break;
              }
      }

      if(!found) {
               throw new System.Exception($"Cannot convert {val} to {typeof(T)}");
       }

    }

    }

    
}
}

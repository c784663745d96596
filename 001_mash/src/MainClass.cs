/*
 * Runs a script file from the command line. It reads options into static fields, turns typed
 * values into an argument list, and hands the file, language, class, method and arguments to
 * CodeUtility or MarshalCodeUtility. Scalar options such as -i add one parsed value to parameters
 * at once. Array options such as -i[] open a list that gathers the following plain arguments until
 * the next option, or the end, calls fixArray to append it as one typed array. When no typed
 * parameter is given, the method receives a single string array instead.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using mash;

public class MainClass {
  /// <summary>
  /// Set by the first plain argument that arrives while no array option is open.
  /// </summary>
  public static string fileName = "";
  /// <summary>
  /// Chooses MarshalCodeUtility over CodeUtility in Main.
  /// </summary>
  public static bool isMarshal = false;
  public static CodeTypes codeType = CodeTypes.Auto;
  /// <summary>
  /// Empty unless -c or -m is given; passed to Execute as is, like methodName.
  /// </summary>
  public static string className = "";
  public static string methodName = "";
  /// <summary>
  /// At most one of these lists is non-null at a time, because every option first calls fixArray,
  /// which nulls them all before a new one opens.
  /// </summary>
  public static List<SByte> sbyteArray = null;
  public static List<Byte> byteArray = null;
  public static List<Int16> shortArray = null;
  public static List<UInt16> ushortArray = null;
  public static List<Int32> intArray = null;
  public static List<UInt32> uintArray = null;
  public static List<Int64> longArray = null;
  public static List<UInt64> ulongArray = null;
  public static List<Single> floatArray = null;
  public static List<Double> doubleArray = null;
  public static List<Boolean> boolArray = null;
  public static List<string> stringArray = null;
  /// <summary>
  /// Arguments in command-line order; an array option adds one element holding its whole array.
  /// </summary>
  public static List<object> parameters = new List<object>();
  /// <summary>
  /// Plain arguments after the file name; used only when parameters stays empty.
  /// </summary>
  public static List<string> defaultArray = new List<string>();

  //Main
  public static int Main(string[] args) {
    // All state is static, so a second Main call in the same process would start with the first
    // call's values.
    if (args != null) {
      int i = 0;
      int argsLength = args.Length;
      for (; i < argsLength; i++) {
        string ar = args[i];
        // ar keeps the original spelling for values and messages; ar2 is used only to match
        // options, so -I and --INT work too.
        string ar2 = ar.ToLower();

        if (ar2 == "-h" || ar2 == "--help") {
          // -h ends the run wherever it appears, before any file is executed, even after valid
          // options.
          usage();
          return -1;
        } else if (ar2 == "-mr" || ar2 == "--marshal") {
          //New Application Domain
          fixArray();
          // Every option, flags included, calls fixArray first to close an open array list.
          isMarshal = true;
        } else if (ar2 == "-cs" || ar2 == "--csharp") {
          fixArray();
          // Unless a language flag is given, Auto is passed on.
          codeType = CodeTypes.CSharp;
        } else if (ar2 == "-vb" || ar2 == "--visualbasic") {
          fixArray();
          codeType = CodeTypes.VisualBasic;
        } else if (ar2 == "-js" || ar2 == "--jscript") {
          fixArray();
          codeType = CodeTypes.JScript;
        } else if (ar2 == "-c" || ar2 == "--class") {
          fixArray();
          // The next argument is taken verbatim even when it looks like an option: -c -m makes
          // "-m" the class name.
          i++;
          string c = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " のクラス名がありません。");
            return -1;
          }
          className = c;
        } else if (ar2 == "-m" || ar2 == "--method" || ar2 == "--mehtod") {
          // Same verbatim rule as -c applies to the method name.
          fixArray();
          i++;
          string m = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " のメソッド名がありません。");
            return -1;
          }
          methodName = m;
        } else if (ar2 == "-sb" || ar2 == "--sbyte") {
          fixArray();
          i++;
          string s = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          sbyte b;
          // TryParse enforces the type's range, so 200 fails for sbyte (-128 to 127) and ends the
          // run with -1.
          if (SByte.TryParse(s, out b)) {
            parameters.Add(b);
          } else {
            Console.Error.WriteLine("'" + ar + "' をsbyte型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-b" || ar2 == "--byte") {
          fixArray();
          i++;
          string b = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          byte b1;
          // Byte accepts 0 to 255; a negative value such as -1 fails.
          if (Byte.TryParse(b, out b1)) {
            parameters.Add(b1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をbyte型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-s" || ar2 == "--short") {
          fixArray();
          i++;
          string s = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          Int16 s1;
          // Int16 accepts -32768 to 32767.
          if (Int16.TryParse(s, out s1)) {
            parameters.Add(s1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をshort型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-us" || ar2 == "--ushort") {
          fixArray();
          i++;
          string s = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          UInt16 s1;
          // UInt16 accepts 0 to 65535.
          if (UInt16.TryParse(s, out s1)) {
            parameters.Add(s1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をushort型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-i" || ar2 == "--int") {
          fixArray();
          i++;
          string t = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          int i1;
          // Each scalar is boxed as its own type, so -i 5 gives an Int32 and -l 5 an Int64.
          if (Int32.TryParse(t, out i1)) {
            parameters.Add(i1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をint型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-ui" || ar2 == "--uint") {
          fixArray();
          i++;
          string t = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          uint i1;
          // UInt32 accepts 0 to 4294967295.
          if (UInt32.TryParse(t, out i1)) {
            parameters.Add(i1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をuint型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-l" || ar2 == "--long") {
          fixArray();
          i++;
          string l = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          long l1;
          if (Int64.TryParse(l, out l1)) {
            parameters.Add(l1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をlong型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-ul" || ar2 == "--ulong") {
          fixArray();
          i++;
          string l = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          ulong l1;
          // UInt64 reaches 18446744073709551615, beyond long's maximum.
          if (UInt64.TryParse(l, out l1)) {
            parameters.Add(l1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をulong型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-f" || ar2 == "--float") {
          fixArray();
          i++;
          string f = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          float d;
          // Single.TryParse without a format provider uses the current culture, so the decimal
          // separator follows the machine's settings.
          if (Single.TryParse(f, out d)) {
            parameters.Add(d);
          } else {
            Console.Error.WriteLine("'" + ar + "' をfloat型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-d" || ar2 == "--double") {
          fixArray();
          i++;
          string d = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          double d1;
          // Double.TryParse also accepts exponent forms such as 1e3 and, like -f, follows the
          // current culture.
          if (Double.TryParse(d, out d1)) {
            parameters.Add(d1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をdouble型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-bo" || ar2 == "--bool") {
          fixArray();
          i++;
          string b = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          bool b1;
          // Boolean.TryParse accepts true or false in any letter case, but not 1 or 0.
          if (Boolean.TryParse(b, out b1)) {
            parameters.Add(b1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をbool型に変換できません。");
            return -1;
          }
        } else if (ar2 == "-st" || ar2 == "--string") {
          fixArray();
          i++;
          string st = (i < argsLength) ? args[i] : "";
          if (i >= argsLength) {
            Console.Error.WriteLine(ar + " の値がありません。");
            return -1;
          }
          // Strings need no conversion: -st -h adds the text "-h" and shows no help.
          parameters.Add(st);
        } else if (ar2 == "-sb[]" || ar2 == "--sbyte[]") {
          fixArray();
          // Opening a list adds nothing yet; fixArray appends it later, so an array option with no
          // values still adds an empty array.
          sbyteArray = new List<sbyte>();
        } else if (ar2 == "-b[]" || ar2 == "--byte[]") {
          fixArray();
          byteArray = new List<byte>();
        } else if (ar2 == "-s[]" || ar2 == "--short[]") {
          fixArray();
          shortArray = new List<short>();
        } else if (ar2 == "-us[]" || ar2 == "--ushort[]") {
          fixArray();
          ushortArray = new List<ushort>();
        } else if (ar2 == "-i[]" || ar2 == "--int[]") {
          fixArray();
          // Repeating an array option, as in -i[] 1 -i[] 2, closes the first list and gives two
          // separate arrays.
          intArray = new List<int>();
        } else if (ar2 == "-ui[]" || ar2 == "--uint[]") {
          fixArray();
          uintArray = new List<uint>();
        } else if (ar2 == "-l[]" || ar2 == "--long[]") {
          fixArray();
          longArray = new List<long>();
        } else if (ar2 == "-ul[]" || ar2 == "--ulong[]") {
          fixArray();
          ulongArray = new List<ulong>();
        } else if (ar2 == "-f[]" || ar2 == "--float[]") {
          fixArray();
          floatArray = new List<float>();
        } else if (ar2 == "-d[]" || ar2 == "--double[]") {
          fixArray();
          doubleArray = new List<double>();
        } else if (ar2 == "-bo[]" || ar2 == "--bool[]") {
          fixArray();
          boolArray = new List<bool>();
        } else if (ar2 == "-st[]" || ar2 == "--string[]") {
          fixArray();
          stringArray = new List<string>();
        } else if (sbyteArray != null) {
          sbyte b;
          // While an array is open, every non-option argument goes into it, the file name
          // included: in -i[] 1 a.cs the text a.cs fails to parse and the run ends. The file has
          // to come before the array or after another option.
          if (SByte.TryParse(ar, out b)) {
            sbyteArray.Add(b);
          } else {
            Console.Error.WriteLine("'" + ar + "' をsbyte型に変換できません。");
            return -1;
          }
        } else if (byteArray != null) {
          byte b;
          if (Byte.TryParse(ar, out b)) {
            byteArray.Add(b);
          } else {
            Console.Error.WriteLine("'" + ar + "' をbyte型に変換できません。");
            return -1;
          }
        } else if (shortArray != null) {
          Int16 s;
          if (Int16.TryParse(ar, out s)) {
            shortArray.Add(s);
          } else {
            Console.Error.WriteLine("'" + ar + "' をshort型に変換できません。");
            return -1;
          }
        } else if (ushortArray != null) {
          UInt16 s;
          if (UInt16.TryParse(ar, out s)) {
            ushortArray.Add(s);
          } else {
            Console.Error.WriteLine("'" + ar + "' をushort型に変換できません。");
            return -1;
          }
        } else if (intArray != null) {
          Int32 i1;
          if (Int32.TryParse(ar, out i1)) {
            intArray.Add(i1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をint型に変換できません。");
            return -1;
          }
        } else if (uintArray != null) {
          UInt32 i1;
          if (UInt32.TryParse(ar, out i1)) {
            uintArray.Add(i1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をuint型に変換できません。");
            return -1;
          }
        } else if (longArray != null) {
          Int64 l1;
          if (Int64.TryParse(ar, out l1)) {
            longArray.Add(l1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をlong型に変換できません。");
            return -1;
          }
        } else if (ulongArray != null) {
          UInt64 l1;
          if (UInt64.TryParse(ar, out l1)) {
            ulongArray.Add(l1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をulong型に変換できません。");
            return -1;
          }
        } else if (floatArray != null) {
          float d;
          if (Single.TryParse(ar, out d)) {
            floatArray.Add(d);
          } else {
            Console.Error.WriteLine("'" + ar + "' をfloat型に変換できません。");
            return -1;
          }
        } else if (doubleArray != null) {
          double d1;
          if (Double.TryParse(ar, out d1)) {
            doubleArray.Add(d1);
          } else {
            Console.Error.WriteLine("'" + ar + "' をdouble型に変換できません。");
            return -1;
          }
        } else if (boolArray != null) {
          bool b;
          if (Boolean.TryParse(ar, out b)) {
            boolArray.Add(b);
          } else {
            Console.Error.WriteLine("'" + ar + "' をbool型に変換できません。");
            return -1;
          }
        } else if (stringArray != null) {
          // A string array takes any non-option text, so a file name after -st[] becomes an
          // element, and fileName stays empty unless it was given earlier.
          stringArray.Add(ar);
        } else if (fileName == "") {
          // Only the first plain argument outside an array becomes the file; later ones go to
          // defaultArray.
          fileName = ar;
        } else {
          defaultArray.Add(ar);
        }
      }
    }
    // Closes a list still open at the end of the command line.
    fixArray();

    if (fileName == "") {
      // Without a file there is nothing to run, so the usage text is printed and -1 returned.
      usage();
      return -1;
    }

    int ret = 0;
    try {
      List<Object> arr = new List<Object>();
      // Typed parameters, when any exist, replace the default string array entirely, so plain
      // arguments after the file are then dropped.
      if (parameters.Count > 0) {
        foreach (object obj in parameters) {
          arr.Add(obj);
        }
      } else {
        // Example: mash.exe a.cs x y gives one argument, the string array {path of this
        // executable, a.cs, x, y}, in the shape of a Main(string[] args) call.
        Assembly asm = Assembly.GetExecutingAssembly();
        string exe = (asm != null) ? asm.Location : "";
        // Inserting the file and then the executable at index 0 leaves the executable first.
        defaultArray.Insert(0, fileName);
        defaultArray.Insert(0, exe);
        arr.Add(defaultArray.ToArray());
      }

      object retObj = null;
      if (isMarshal) {
        // -mr runs the file in a new application domain.
        retObj = MarshalCodeUtility.Execute(fileName, "", null, codeType, className, methodName, arr.ToArray());
      } else {
        retObj = CodeUtility.Execute(fileName, "", null, codeType, className, methodName, arr.ToArray());
      }

      // Only an int result sets the exit code; void methods and other return types leave 0.
      if (retObj != null && retObj is int) {
        ret = (int)retObj;
      }
    } catch (TargetInvocationException e) {
      // An exception from the script's method comes wrapped by reflection, so the inner exception
      // is printed, not the wrapper.
      Console.Error.Write("" + e.InnerException);
      ret = -1;
    } catch (Exception e) {
      // Any other failure, such as one thrown before the method runs, is printed whole.
      Console.Error.Write("" + e);
      ret = -1;
    }

    return ret;
  }

  //使用方法の表示
  private static void usage() {
    // Prints to standard output; help and a missing file both return -1 after it.
    Console.WriteLine("usage: mash.exe file [args...] [-cm name] [-sbuilfdbt[] value] [-cs|vb|js] [-mr] [-h]");
    Console.WriteLine("  file                 実行するファイル名");
    Console.WriteLine("  args                 引数リスト(空白区切り)");
    Console.WriteLine("                       -sbuilfdbt[]指定時はargs無効");
    Console.WriteLine("  -c   | --class       nameをクラス名とする");
    Console.WriteLine("                       省略時はファイル名(拡張子除く)");
    Console.WriteLine("  -m   | --method      nameをメソッド名とする");
    Console.WriteLine("                       省略時はMain");
    Console.WriteLine("  -sb  | --sbyte       sbyte型の1個の引数");
    Console.WriteLine("  -sb[]| --sbyte[]     sbyte配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -b   | --byte        byte型の1個の引数");
    Console.WriteLine("  -b[] | --byte[]      byte配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -s   | --short       short型の1個の引数");
    Console.WriteLine("  -s[] | --short[]     short配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -us  | --ushort      ushort型の1個の引数");
    Console.WriteLine("  -us[]| --ushort[]    ushort配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -i   | --int         int型の1個の引数");
    Console.WriteLine("  -i[] | --int[]       int配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -ui  | --uint        uint型の1個の引数");
    Console.WriteLine("  -ui[]| --uint[]      uint配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -l   | --long        long型の1個の引数");
    Console.WriteLine("  -l[] | --long[]      long配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -ul  | --ulong       ulong型の1個の引数");
    Console.WriteLine("  -ul[]| --ulong[]     ulong配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -f   | --float       float型の1個の引数");
    Console.WriteLine("  -f[] | --float[]     float配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -d   | --double      double型の1個の引数");
    Console.WriteLine("  -d[] | --double[]    double配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -bo  | --bool        bool型の1個の引数");
    Console.WriteLine("  -bo[]| --bool[]      bool配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -st  | --string      string型の1個の引数");
    Console.WriteLine("  -st[]| --string[]    string配列型のn個の引数(空白区切り)");
    Console.WriteLine("  -cs  | --csharp      言語をC#とする");
    Console.WriteLine("  -vb  | --visualbasic 言語をVisualBasicとする");
    Console.WriteLine("  -js  | --jscript     言語をJScriptとする");
    Console.WriteLine("                       省略時は拡張子により判別");
    Console.WriteLine("  -mr  | --marshal     新規のアプリケーションドメインで実行");
    Console.WriteLine("                       省略時は既定のアプリケーションドメインで実行");
    Console.WriteLine("  -h   | --help        オプションの一覧を表示");
  }

  //直前の配列値を固定化
  private static void fixArray() {
    // Appends the one open list, if any, as a typed array; the else-if chain depends on at most
    // one list being non-null.
    if (sbyteArray != null) {
      parameters.Add(sbyteArray.ToArray());
    } else if (byteArray != null) {
      parameters.Add(byteArray.ToArray());
    } else if (shortArray != null) {
      parameters.Add(shortArray.ToArray());
    } else if (ushortArray != null) {
      parameters.Add(ushortArray.ToArray());
    } else if (intArray != null) {
      parameters.Add(intArray.ToArray());
    } else if (uintArray != null) {
      parameters.Add(uintArray.ToArray());
    } else if (longArray != null) {
      parameters.Add(longArray.ToArray());
    } else if (ulongArray != null) {
      parameters.Add(ulongArray.ToArray());
    } else if (floatArray != null) {
      parameters.Add(floatArray.ToArray());
    } else if (doubleArray != null) {
      parameters.Add(doubleArray.ToArray());
    } else if (boolArray != null) {
      parameters.Add(boolArray.ToArray());
    } else if (stringArray != null) {
      parameters.Add(stringArray.ToArray());
    }
    // With every list reset, plain arguments after any option go to fileName or defaultArray again
    // until a new array option opens.
    sbyteArray = null;
    byteArray = null;
    shortArray = null;
    ushortArray = null;
    intArray = null;
    uintArray = null;
    longArray = null;
    ulongArray = null;
    floatArray = null;
    doubleArray = null;
    boolArray = null;
    stringArray = null;
  }
}

/*
 * Static helpers for spawning and searching GameObjects, and extension methods that check or clean
 * strings used as file names, paths and chat text. The three CreateGameObject overloads share one
 * placement routine: parent without keeping world pose, reset local position, rotation and scale,
 * and copy the parent's layer. The string helpers either reject input (IsValidFileName), swap
 * unwanted characters for spaces or look-alikes, or normalise slashes so directory strings always
 * end in one '/'. CheckPathForNewProject builds on SlashDirectory to decide if a folder is missing
 * or empty.
 */
using System.Text;
using System;
using UnityEngine;

static public class CommonUtils{



  /// <summary>
  /// Clones res when given, otherwise makes an empty object, so the result always sits at the
  /// parent's origin with unit scale.
  /// </summary>
  static public GameObject CreateGameObject(GameObject res , string name , Transform parent){
    if(res != null)
    {
      GameObject instance = (GameObject)GameObject.Instantiate(res);
      instance.name = name;
      // Passing false keeps the local values rather than the world pose, and the next three lines
      // then overwrite them anyway.
      instance.transform.SetParent(parent,false);
      instance.transform.localPosition = Vector3.zero;
      instance.transform.localRotation = Quaternion.identity;
      instance.transform.localScale = Vector3.one;
      // Without a parent the object keeps its own layer.
      if(parent!=null) instance.layer = parent.gameObject.layer;
      return instance;
    }else{
      GameObject instance = new GameObject(name);
      instance.transform.SetParent(parent,false);
      instance.transform.localPosition = Vector3.zero;
      instance.transform.localRotation = Quaternion.identity;
      instance.transform.localScale = Vector3.one;
      if(parent!=null) instance.layer = parent.gameObject.layer;
      return instance;
    }
  }

  /// <summary>
  /// With res, the clone must already carry T; without res, a fresh empty object gets T added.
  /// </summary>
  static public T CreateGameObject<T>(GameObject res , string name , Transform parent) where T: Component{
    if(res != null)
    {
      GameObject instance = (GameObject)GameObject.Instantiate(res);
      instance.name = name;
      instance.transform.SetParent(parent,false);
      instance.transform.localPosition = Vector3.zero;
      instance.transform.localRotation = Quaternion.identity;
      instance.transform.localScale = Vector3.one;
      if(parent!=null) instance.layer = parent.gameObject.layer;
      T component = instance.GetComponent<T>();
      // When the clone lacks T it is destroyed and the caller receives null.
      if(component==null) GameObject.Destroy(instance);
      return component;
    }else{
      GameObject instance = new GameObject(name);
      instance.transform.SetParent(parent,false);
      instance.transform.localPosition = Vector3.zero;
      instance.transform.localRotation = Quaternion.identity;
      instance.transform.localScale = Vector3.one;
      if(parent!=null) instance.layer = parent.gameObject.layer;
      T component = instance.AddComponent<T>();
      return component;
    }
  }
  
  /// <summary>
  /// Any collider the primitive comes with is removed, leaving only mesh and renderer.
  /// </summary>
  static public GameObject CreateGameObject(PrimitiveType primitive , string name , Transform parent){
    GameObject instance = (GameObject)GameObject.CreatePrimitive(primitive);
    instance.name = name;
    instance.transform.SetParent(parent,false);
    instance.transform.localPosition = Vector3.zero;
    instance.transform.localRotation = Quaternion.identity;
    instance.transform.localScale = Vector3.one;
    if(parent!=null) instance.layer = parent.gameObject.layer;
    if(instance.GetComponent<Collider>()!=null) GameObject.Destroy(instance.GetComponent<Collider>());
    return instance;
  }
  
  /// <summary>
  /// Searches depth first: Find covers this level, then each child's subtree in order, returning
  /// the first match.
  /// </summary>
  static public Transform FindChildRecur(this Transform parent,string childName){
    Transform ret =parent.Find(childName);
    if(ret==null)
    {
      int childCount = parent.childCount;
      for(int i=0;i<childCount;++i)
      {
        ret = FindChildRecur(parent.GetChild(i),childName);
        if(ret!=null) return ret;
      }
      return null;
    }
    return ret;
  }

  /// <summary>
  /// Unity defers Destroy to the end of the frame, so childCount stays fixed while this loop walks
  /// every child by index.
  /// </summary>
  static public void DestroyChild(GameObject gameObject){
    for(int i=0;i<gameObject.transform.childCount;++i)
    {
      GameObject.Destroy(gameObject.transform.GetChild(i).gameObject);
    }
  }

  /// <summary>
  /// Returns false for anything unsafe as a file or relative path; for example "a/b" passes only
  /// when allowSlash is true, and "a /b" never passes.
  /// </summary>
  static public bool IsValidFileName(this string name , bool allowSlash)
  {
    // The 50-character limit is applied before trimming, so surrounding spaces count toward it.
    if(name.Length > 50) return false;  
    string clampName = name.Trim();
    if(System.String.IsNullOrEmpty(clampName)) return false;
    //시작점이 .인 경우는 stream에서는 문제가 생긴다. (버전에 따라 다르며 OS마다 다를 수 있다.)
    if(clampName == ".") return false;
    if(clampName == "..") return false;
    if(clampName == "...") return false;
    // Any "..", a dot or space next to a slash, or a doubled slash anywhere is rejected, which
    // also blocks leaving the folder.
    if(clampName.IndexOf("..")>=0) return false;
    if(clampName.IndexOf("./")>=0) return false;
    if(clampName.IndexOf(".\\")>=0) return false;
    if(clampName.IndexOf("/.")>=0) return false;
    if(clampName.IndexOf("\\.")>=0) return false;
    if(clampName.IndexOf(" /")>=0) return false;
    if(clampName.IndexOf(" \\")>=0) return false;
    if(clampName.IndexOf("/ ")>=0) return false;
    if(clampName.IndexOf("\\ ")>=0) return false;
    if(clampName.IndexOf("//")>=0) return false;
    if(clampName.IndexOf("\\\\")>=0) return false;
    // Indexing is safe here because the empty trimmed case has already returned.
    if(clampName[0] == '.') return false;
    if(clampName[clampName.Length-1] == '.') return false;
    if(clampName[0] == '/' || clampName[0] == '\\') return false;
    if(clampName[clampName.Length-1] == '/'  || clampName[clampName.Length-1] == '\\') return false;
    // Character checks run on the untrimmed name; slashes are refused only when allowSlash is
    // false.
    for (int i = 0; i < name.Length; ++i ){
      if(name[i] == ':') return false;
      if(name[i] == '*') return false;
      if(name[i] == '?') return false;      
      if(name[i] == '\"') return false;
      if(name[i] == '<') return false;
      if(name[i] == '>') return false;
      if(name[i] == '|') return false;
      if(name[i] == '\r') return false;
      if(name[i] == '\n') return false;
      if(name[i] == '\t') return false;
      if(!allowSlash)
      {
        if(name[i] == '\\') return false;
        if(name[i] == '/') return false;
      }
    }
    return true;
  }
  /// <summary>
  /// Replaces each reserved or whitespace-control character with a space instead of rejecting it,
  /// so "a:b" becomes "a b"; dots and length are left as they are.
  /// </summary>
  static public string ValidFileName(this string name )
  {
    StringBuilder temp = new StringBuilder(name.Length+5);
    for (int i = 0; i < name.Length; ++i ){    
        if(name[i] == ':') temp.Append(" ");
        else if(name[i] == '*') temp.Append(" ");
        else if(name[i] == '?') temp.Append(" ");
        else if(name[i] == '\"') temp.Append(" ");
        else if(name[i] == '<') temp.Append(" ");
        else if(name[i] == '>') temp.Append(" ");
        else if(name[i] == '|') temp.Append(" ");
        else if(name[i] == '\\') temp.Append(" ");
        else if(name[i] == '/') temp.Append(" ");
        else if(name[i] == '\r') temp.Append(" ");
        else if(name[i] == '\n') temp.Append(" ");
        else if(name[i] == '\t') temp.Append(" ");
        else temp.Append(name[i]);
    }
    return temp.ToString();
  }
  
  /// <summary>
  /// Newline chars (\r\n and \n) change to " ".
  /// it's good for serialize or deserialize simple format.
  /// </summary>
  static public string SingleLine(this string s )
  {
    // "\r\n" is replaced first so a Windows line break becomes one space, not two; a lone "\r" is
    // kept.
    string ret = s.Replace("\r\n"," ").Replace("\n"," ");
    return ret;
  }
  /// <summary>
  /// double quo , lose quo , bigger quo , tap.
  /// It's NOT good for a file name.
  /// </summary>
  static public string AntiCode(this string s)
  {
    // Quotes become backticks, angle brackets become full-width brackets and tabs become spaces;
    // the extra capacity is only a sizing hint.
    StringBuilder temp = new StringBuilder(s.Length + 10);    
    for (int i = 0; i< s.Length; ++i)
    {      
      if (s[i] == '\"')
        temp.Append("`");
      else if (s[i] == '<')
        temp.Append(@"＜");
      else if (s[i] == '>')
        temp.Append("＞");
      else if (s[i] == '\t')
        temp.Append(" ");
      else 
      temp.Append(s[i]);
    }
    return temp.ToString();
  }
  static public string ChatFilter(this string s)
  {
    StringBuilder temp = new StringBuilder(90);
    // Same substitutions as AntiCode, but at most the first 80 characters are read, so longer text
    // is cut off.
    for(int i=0;i< s.Length && i < 80; ++i)
    {
      if (s[i] == '\"')
        temp.Append("`");
      else if (s[i] == '<')
        temp.Append(@"＜");
      else if (s[i] == '>')
        temp.Append("＞");
      else if (s[i] == '\t')
        temp.Append(" ");
      else
      temp.Append(s[i]);
    }
    return temp.ToString();
  }
  /// <summary>
  /// 디렉토리 String이 빈 조합인지 검사하고 아닌 경우 반듯이 마지막에 / 가 붙도록 한다.
  /// </summary>
  static public string SlashDirectory(this string dir)
  {
    if(dir==null) return string.Empty;
    if(dir==string.Empty) return string.Empty;
    
    // Backslashes become '/', and two passes collapse runs of up to four slashes into one, e.g.
    // "a\\\\b" gives "a/b".
    dir = dir.Replace("\\","/").Replace("//","/").Replace("//","/");
    
    if (dir[dir.Length - 1] != '/'){
      dir+="/";
    }
    return dir;
  }
  static public string SlashFilename(this string dir)
  {
    if(dir==null) return string.Empty;
    if(dir==string.Empty) return string.Empty;
    
    dir = dir.Replace("\\","/").Replace("//","/").Replace("//","/");    
    return dir;
  }
  /// <summary>
  /// 비어있는 폴더에 프로젝트 새상성 확인.
  /// </summary>
  static public bool CheckPathForNewProject(string try_path)
  {
    // Null or empty input turns into an empty string, which is not an existing directory, so it
    // counts as usable.
    string path_result = SlashDirectory(try_path);
    if(!System.IO.Directory.Exists(path_result)) return true;//신규 생성은 무조건 가능.
    
    string[] dirs = System.IO.Directory.GetFiles(path_result);
    string[] files = System.IO.Directory.GetDirectories(path_result);
    // The folder qualifies only when it has neither files nor subfolders.
    if(dirs.Length == 0 && files.Length == 0)
    {
      return true;
    }
    return false;
  }  
  static public string ClampByDot(this string s , int maxlength){
    // Limits below 3 are raised to 3 so at least one character fits before the two dots.
    if(maxlength<3) maxlength = 3;
    if(s.Length > maxlength)
    {
      // For example "abcdefg" with maxlength 5 gives "abc..", exactly five characters.
      return s.Substring(0,maxlength-2)+"..";
    }
    return  s;
  }

  

}

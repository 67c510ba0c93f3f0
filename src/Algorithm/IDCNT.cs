using UnityEngine;

/// <summary>
/// 이 구조체는 아이디에 카운트를 추가할 수 있다.
/// </summary>
[System.Serializable]
public struct IDCNT
{  
  public int id;
  public int count;  
  public IDCNT(int _id , int _count){
    id = _id;
    count = _count;    
  }
}


/// <summary>
/// Same as IDCNT plus max. The constructor does not check count against max.
/// </summary>
[System.Serializable]
public struct IDCNTMAX
{
  public int id;
  public int count;
  public int max;
  public IDCNTMAX(int _id , int _count , int _max){
    id = _id;
    count = _count;
    max = _max;
  }
}

using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// DownLoad 하는 파일 명, CheckSum, Data 리스트. 
/// 파일 명 - 체크썸이라는 글로벌 테이블로부터 가져옴, 현재 Data 리스트가 맞는지 체크한다.
/// </summary>
[System.Serializable]
public struct CheckSumData : IComparable<CheckSumData>
{
    public string filename;
    public int filesize;
    public string checksum1;

    public CheckSumData(string filename, int filesize, string checksum1, string checksum2, int version, int patchVersion)
    {
        this.filename = filename;
        this.filesize = filesize;
        this.checksum1 = checksum1;
    }

    /// <summary>
    /// 패치파일 목록 정보 파일에서 삭제된 파일인지를 알려준다.
    /// </summary>
    public bool IsDeleted { get { return filesize == -1 && string.IsNullOrEmpty(checksum1); } }

    /// <summary>
    /// 파일명으로 정렬하여 O(logN)으로 검색하기 위한 기준 정의 Interface. 
    /// </summary>
    public int CompareTo(CheckSumData other)
    {
        // Ordinal comparison keeps the sort order independent of culture, so a list sorted with it
        // can be binary-searched with the same comparer.
        return String.CompareOrdinal(filename, other.filename);
    }
}

public class CResourceCheckSumData : ScriptableObject
{
    [SerializeField]
    public PackageMetaInfo packageMetaInfo = null;
    [SerializeField]
    public List<CheckSumData> GlobalData = new List<CheckSumData>();

    public void ClearData()
    {
        GlobalData.Clear();
    }

    public void AddNewData(string name, int size, string checksum1, string checksum2, int version, int patchVersion)
    {
        CheckSumData checkSumData = new CheckSumData(name, size, checksum1, checksum2, version, patchVersion);
        // Entries are appended as given: not sorted, and duplicate names are kept.
        GlobalData.Add(checkSumData);
    }
}

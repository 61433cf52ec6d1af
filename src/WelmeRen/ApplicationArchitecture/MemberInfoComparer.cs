/*
 * Orders reflection members by name alone with a culture-sensitive string comparison, so overloads
 * compare as equal.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WelmeRen.ApplicationArchitecture
{
    public class MemberInfoComparer : IComparer<MemberInfo>
    {
        public int Compare(MemberInfo mi1,MemberInfo mi2)
        {
            return mi1.Name.CompareTo(mi2.Name);
        }
    }
}

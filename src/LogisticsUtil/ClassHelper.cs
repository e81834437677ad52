using System;

namespace LogisticsUtil
{
    public static class ClassHelper
    {
        /// <summary>
        /// The first loaded type whose FullName is the term or ends with "." + term; null when none.
        /// </summary>
        public static Type GetTypeByFullNameEndWithTerm(string i_sTerm)
        {
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in asm.GetTypes())
                {
                    if (t.FullName == i_sTerm || t.FullName.EndsWith("." + i_sTerm))
                    {
                        return t;
                    }
                }
            }
            return null;
        }
    }
}

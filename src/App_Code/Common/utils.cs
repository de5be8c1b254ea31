/*
 * Pages a list in memory. count receives the full size. With 11 items, pageIndex 2 and pageSize
 * 10, it skips 10 and returns one item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalnoRen.Common
{
    public class utils
    {
        /// <summary>
        /// 列表分页:count为总数,返回第pageIndex页
        /// </summary>
        public static List<T> PageForList<T>(List<T> list, int pageIndex, int pageSize, ref int count)
        {
            count = list.Count;
            return list.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }
    }
}

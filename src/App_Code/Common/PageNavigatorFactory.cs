/*
 * createFactory returns a NumberPageNavigator for any type passed, and NumberPage is the enum's
 * only value.
 */
using System;

namespace DalnoRen.Common
{
    public class PageNavigatorFactory
    {
        public enum PageNavigatorType
        {
            /// <summary>
            /// 数字页码
            /// </summary>
            NumberPage
        }

        public static PageNavigator createFactory(PageNavigatorType type)
        {
            return new NumberPageNavigator();
        }
    }
}

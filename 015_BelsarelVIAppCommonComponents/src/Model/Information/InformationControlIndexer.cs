/*
 * Keeps a position within a fixed, non-empty list of InformationControlType values, where Prev and
 * Next wrap around the ends. The constructor throws ArgumentNullException for an empty list as
 * well as a null one. Count is captured once at construction, so later changes to the list are not
 * reflected in it.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Model.Information
{
    public class InformationControlIndexer
    {
        private readonly List<InformationControlType> _typeList;

        private int _index;

        private readonly int _count;

        public IEnumerable<InformationControlType> TypeList => _typeList;

        public int Index => _index;

        public int Count => _count;

        /// <summary>
        /// <see cref="TaskImageViewModel"/>の情報制御クラスを取得します。
        /// </summary>
        /// <param name="typeList"></param>
        public InformationControlIndexer(List<InformationControlType> typeList, int index)
        {
            if (typeList == null || typeList.Count == 0)
            {
                throw new ArgumentNullException(nameof(typeList));
            }

            _index = index;
            _typeList = typeList;
            _count = _typeList.Count;
            UpdateIndex();
        }

        public void Prev()
        {
            _index--;
            UpdateIndex();
        }

        public void Next()
        {
            _index++;
            UpdateIndex();
        }

        /// <summary>
        /// <see cref="Index"/>を最新化します。
        /// </summary>
        private void UpdateIndex()
        {
            // An index at or past the end becomes 0 rather than being reduced modulo the count,
            // and any negative index becomes the last position. With a count of 3, an index of 5
            // becomes 0 and an index of -4 becomes 2. Each loop body runs at most once.
            while (_index >= _count)
            {
                _index = 0;
            }

            while (_index < 0)
            {
                _index = _count - 1;
            }
        }
    }
}

using System;
using System.Linq;
using System.Collections.Generic;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// Classification labels keyed by bounding box. A key with a null value is an object without a
    /// class.
    /// </summary>
    public class ClassificationAnnotationData : AnnotationData
    {
        /// <summary>
        /// True only when at least one box has a non-null class. An empty dictionary or all-null
        /// values give false.
        /// </summary>
        public override bool IsTrainable
        {
            get
            {
                // 파일 내 오브젝트가 존재하지 않거나 오브젝트들의 클래스 정보가 없으면
                if (Classes?.Any() != true)
                    return false;

                // 오브젝트가 하나라도 설정된 클래스가 있으면
                foreach (KeyValuePair<IBoundingBox, ClassData> pair in Classes)
                    if (pair.Value != null)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// 오브젝트(key)의 Class 타입(value)을 찾을 수 있는 Dictionary 입니다.
        /// 읽기 전용이며, 수정은 인덱서를 통해 가능합니다.
        /// </summary>
        public Dictionary<IBoundingBox, ClassData> Classes { get; private set; } = new Dictionary<IBoundingBox, ClassData>();

        public ClassificationAnnotationData()
        {
            AnnotationType = TaskType.Classification;
        }

        /// <summary>
        /// 클래스 타입을 저장하는 Dictionary에서 <paramref name="boundingBox"/>의 클래스 타입을 찾아 가져옵니다.
        /// </summary>
        /// <param name="boundingBox"></param>
        /// <returns></returns>
        public ClassData GetNearestClassData(IBoundingBox boundingBox)
        {
            if (boundingBox is null)
                throw new ArgumentNullException(nameof(boundingBox));

            if (Classes?.Any() == true)
            {
                // The match is whichever key GetContainsCenterPointBoundingBox returns, not an
                // exact equality. The result is null when none qualifies or when its value is
                // null.
                IBoundingBox data = boundingBox.GetContainsCenterPointBoundingBox(Classes.Keys.ToList());

                if (!(data is null))
                    if (!(Classes[data] is null))
                        return Classes[data];
            }

            return null;
        }

        public ClassData GetClassData(IBoundingBox boundingBox)
        {
            // Exact lookup via Equal rather than the dictionary hash, scanned in order, so the
            // first equal key wins.
            foreach (KeyValuePair<IBoundingBox, ClassData> pair in Classes)
                if (pair.Key.Equal(boundingBox))
                    return pair.Value;

            return null;
        }

    }
}

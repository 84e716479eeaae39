/*
 * Holds user display settings, namely the background type and the super pixel parameters, for
 * DataContract serialization under fixed member names. One method sets the defaults; it runs from
 * the constructor and, through OnDeserializing, before deserialized values are applied, since
 * DataContractSerializer does not run constructors. Members missing from the data therefore keep
 * those defaults. Setting BackgroundType through its property raises BackgroundTypeUpdated.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Model.Background;


namespace Belsarel.VI.App.Common.Components
{
    [DataContract]
    public class UserCustom
    {
        #region イベント

        /// <summary>
        /// バックグラウンドタイプが更新された時
        /// </summary>
        public event EventHandler BackgroundTypeUpdated;

        #endregion


        #region プロパティ

        /// <summary>
        /// バックグラウンド表示のタイプ
        /// </summary>
        [DataMember(Name = "backgroundType")]
        public Model.Background.BackgroundType BackgroundType
        {
            get
            {
                return _backgroundType;
            }
            set
            {
                _backgroundType = value;
                // Raised on every assignment, even when the value is unchanged.
                BackgroundTypeUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// スーパーピクセル処理のパラメータ
        /// </summary>
        [DataMember(Name = "superPixelParameter")]
        public Model.SuperPixelParameter SuperPixelParameter
        {
            get
            {
                return _superPixelParameter;
            }
            set
            {
                _superPixelParameter = value;
            }
        }


        BackgroundType _backgroundType;

        SuperPixelParameter _superPixelParameter;

        #endregion


        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserCustom()
        {
            LoadInitialize(new StreamingContext());
        }

        /// <summary>
        /// デシリアライズの最初の処理
        /// </summary>
        [OnDeserializing]
        void LoadInitialize(StreamingContext c)
        {
            // Assigns the fields directly, so setting the defaults raises no
            // BackgroundTypeUpdated.
            _backgroundType = BackgroundType.Stripe;

            _superPixelParameter = new SuperPixelParameter(false, 20, 10f, 5, 20);
        }

        #endregion
    }
}

/*
 * Holds a serializable list of composite image parameters, each tied to a device, along with the
 * names of the most recently chosen one. Callers read a copied snapshot through
 * CompositeImageParameters, while the register, add, clone and remove methods change the private
 * backing list that is serialized as compositeImageParameters. The add and clone paths first make
 * the name unique among entries with the same DeviceName by appending a suffix. They then go
 * through RegisterCompositeImageParameter, which replaces entries with the same name and
 * ImagingDeviceConfig name and puts the new one first. The latest selection is stored only as a
 * device name and parameter name pair, and it is looked up in the list again on each read.
 */
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common.Components.Model
{
    [DataContract]
    public class CaptureConfig
    {
        [DataMember(Name = "imageExtension")]
        public string ImageExtension { get; set; } = ".bmp";

        /// <summary>
        /// Starts as null and is created on the first read of CompositeImageParameters.
        /// RegisterCompositeImageParameter reads that getter before its Insert, so the list exists
        /// by then.
        /// </summary>
        [DataMember(Name = "compositeImageParameters")]
        private List<CompositeImageParameter> _CompositeImageParameters { get; set; }

        /// <summary>
        /// Returns a fresh copy on each read, so callers cannot change the stored list. Queries
        /// built on it also stay valid while the methods below remove items from the backing list.
        /// </summary>
        public IReadOnlyList<CompositeImageParameter> CompositeImageParameters
        {
            get
            {
                if (_CompositeImageParameters == null)
                {
                    _CompositeImageParameters = new List<CompositeImageParameter>();
                }

                return _CompositeImageParameters.ToList();
            }
        }

        /// <summary>
        /// Only the names are serialized. The selection is matched against the list again on every
        /// read of LatestCompositeImageParameter.
        /// </summary>
        [DataMember(Name = "latestDeviceName")]
        private string LatestDeviceName { get; set; }

        [DataMember(Name = "latestCompositeImageParameterName")]
        private string LatestCompositeImageParameterName { get; set; }

        /// <summary>
        /// Returns null when no device name is stored, no entry has that DeviceName, no parameter
        /// name is stored, or none of that device's entries has that Name. When names repeat, the
        /// first match in list order wins, and that is the most recently registered one.
        /// </summary>
        public CompositeImageParameter LatestCompositeImageParameter
        {
            get
            {
                if (string.IsNullOrEmpty(LatestDeviceName) == false)
                {
                    var data = CompositeImageParameters.Where(data => data.DeviceName == LatestDeviceName);
                    if (data.Any() && string.IsNullOrEmpty(LatestCompositeImageParameterName) == false)
                    {
                        return data.FirstOrDefault(data => data.Name == LatestCompositeImageParameterName);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Passing null clears both names, after which LatestCompositeImageParameter returns null.
        /// The parameter does not have to be in the list.
        /// </summary>
        public void RegisterLatestCompositeImageParameter(CompositeImageParameter compositeImageParameter)
        {
            LatestDeviceName = compositeImageParameter?.DeviceName;
            LatestCompositeImageParameterName = compositeImageParameter?.Name;
        }

        /// <summary>
        /// A null argument is ignored. An entry is replaced only when its Name is non-empty and
        /// matches and its ImagingDeviceConfig.Name also matches, so entries with an empty name are
        /// never replaced and can repeat. The new entry always goes to index 0, which keeps the
        /// list newest first.
        /// </summary>
        public void RegisterCompositeImageParameter(CompositeImageParameter compositeImageParameter)
        {
            if (compositeImageParameter != null)
            {
                var existsData = CompositeImageParameters.Where(data => data.Name == compositeImageParameter.Name);
                if (string.IsNullOrEmpty(compositeImageParameter.Name) == false && existsData.Any())
                {
                    var existsSameDeviceData = existsData.Where(data => data.ImagingDeviceConfig.Name == compositeImageParameter.ImagingDeviceConfig.Name);
                    if (existsSameDeviceData.Any())
                    {
                        // Removing inside this loop is allowed because existsSameDeviceData is
                        // built on the snapshot copy, not on _CompositeImageParameters.
                        foreach (var data in existsSameDeviceData)
                        {
                            _CompositeImageParameters.Remove(data);
                        }
                    }
                }

                _CompositeImageParameters.Insert(0, compositeImageParameter);
            }
        }

        /// <summary>
        /// Uses the same Name and ImagingDeviceConfig.Name match that
        /// RegisterCompositeImageParameter replaces on, but without its non-empty name check. Two
        /// empty or null names on the same device therefore count as a match.
        /// </summary>
        public bool IsExistsSameNameCompositeImageParameter(CompositeImageParameter compositeImageParameter)
        {
            if (compositeImageParameter == null)
            {
                throw new ArgumentNullException(nameof(compositeImageParameter));
            }

            var data = CompositeImageParameters.Where(data => data.Name == compositeImageParameter.Name);
            if (data.Any())
            {
                if (data.Any(data => data.ImagingDeviceConfig.Name == compositeImageParameter.ImagingDeviceConfig.Name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a parameter from the device, then names and registers it through the overload
        /// below, so the returned object is already in the list.
        /// </summary>
        public CompositeImageParameter AddNewCompositeImageParameter(IImagingDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var newParam = new CompositeImageParameter(device);
            return AddNewCompositeImageParameter(newParam);
        }

        public CompositeImageParameter AddNewCompositeImageParameter(CompositeImageParameter param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            // Appends the suffix until no entry with the same DeviceName has the name. For
            // example, with "A" and "A" plus one suffix both present, the result is "A" with two
            // suffixes. The passed object itself is renamed and registered, not a copy.
            var baseName = "のコピー";
            var name = param.Name;
            var isExists = CompositeImageParameters.Where(data => data.DeviceName == param.DeviceName)
                                                   .FirstOrDefault(data => data.Name == name);
            while (isExists != null)
            {
                name += baseName;
                isExists = CompositeImageParameters.Where(data => data.DeviceName == param.DeviceName)
                                                   .FirstOrDefault(data => data.Name == name);
            }

            param.Name = name;

            RegisterCompositeImageParameter(param);
            return param;
        }

        public CompositeImageParameter CloneCompositeImageParameter(CompositeImageParameter compositeImageParameter)
        {
            if (compositeImageParameter == null)
            {
                throw new ArgumentNullException(nameof(compositeImageParameter));
            }

            // Serializing and then deserializing yields a separate instance, so renaming and
            // registering it leaves the source object untouched.
            var newParam = JsonSerializer.FromJsonString<CompositeImageParameter>(JsonSerializer.ToJsonString(compositeImageParameter));

            var baseName = "のコピー";
            // The loop starts from the source name. If the source is in the list under the same
            // DeviceName, the loop compares against it, so the copy gets at least one suffix.
            newParam.Name = compositeImageParameter.Name;
            var isExists = CompositeImageParameters.Where(data => data.DeviceName == compositeImageParameter.DeviceName)
                                                   .FirstOrDefault(data => data.Name == newParam.Name);
            while (isExists != null)
            {
                newParam.Name += baseName;
                isExists = CompositeImageParameters.Where(data => data.DeviceName == compositeImageParameter.DeviceName)
                                                   .FirstOrDefault(data => data.Name == newParam.Name);
            }

            RegisterCompositeImageParameter(newParam);
            return newParam;
        }

        /// <summary>
        /// Removes by equality from the live list, and List.Remove ignores a parameter that is not
        /// present. The latest-selection names are left as they are.
        /// </summary>
        public void RemoveCompositeImageParameter(CompositeImageParameter compositeImageParameter)
        {
            if (compositeImageParameter == null)
            {
                throw new ArgumentNullException(nameof(compositeImageParameter));
            }

            _CompositeImageParameters.Remove(compositeImageParameter);
        }

        /// <summary>
        /// Never returns an empty sequence. When no entry's DeviceName equals device.Name, a
        /// default parameter is created, renamed if needed and registered, so this call can change
        /// the stored list.
        /// </summary>
        public IEnumerable<CompositeImageParameter> GetUsableCompositeImageParameters(IImagingDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var items = CompositeImageParameters.Where(data => data.DeviceName == device.Name)
                                                .ToList();

            if (items.Any() == false)
            {
                items.Add(AddNewCompositeImageParameter(device));
            }

            return items;
        }
    }
}

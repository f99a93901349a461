/*
 * Issues short-lived four-character codes per device id, held in a static dictionary shared by
 * every instance. Assign first awaits the link-feature validation, then does all dictionary work
 * under one lock: it purges expired entries and either returns the device's still-valid code with
 * its remaining time or stores a fresh code valid for fifteen minutes. Characters come from a
 * cryptographic generator, and rejection sampling keeps each of the 36 symbols equally likely.
 */
using Zenlelin.Domain.Core.ViewModels.AndroidViewModels;
using Zenlelin.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Zenlelin.Services.Business
{
    public class AndroidService : IAndroidService
    {
        /// <summary>
        /// Static, so codes survive across service instances; read and written only while holding
        /// _codesLock.
        /// </summary>
        private static Dictionary<string, TemporarySessionData> _codes
            = new Dictionary<string, TemporarySessionData>();

        private static readonly object _codesLock = new object();

        private static readonly RandomNumberGenerator _randomGenerator = new RNGCryptoServiceProvider();

        private readonly IValidationService _validationService;

        public AndroidService(IValidationService validationService)
        {
            _validationService = validationService;
        }

        public async Task<TemporarySessionViewModel> Assign(string deviceId)
        {
            await _validationService.ValidateIsLinkFeatureAllowed();

            lock (_codesLock)
            {
                FixNullCodesObject();

                RemoveOblosatedCodes();

                if (_codes.ContainsKey(deviceId))
                {
                    var code = _codes[deviceId];
                    // A repeat call from the same device inside the window gets the same code
                    // back, with a smaller TimeLeft.
                    if (DateTime.Now < code.ExpirationTime)
                    {
                        return new TemporarySessionViewModel
                        {
                            Code = code.Code,
                            TimeLeft = code.ExpirationTime - DateTime.Now,
                        };
                    }

                    _codes.Remove(deviceId);
                }

                FixNullCodesObject();

                var newCode = new TemporarySessionData
                {
                    Code = GenerateRandomCode(),
                    ExpirationTime = DateTime.Now.AddMinutes(15),
                };
                _codes[deviceId] = newCode;

                return new TemporarySessionViewModel
                {
                    Code = newCode.Code,
                    TimeLeft = newCode.ExpirationTime - DateTime.Now,
                };
            }
        }

        /// <summary>
        /// Reads _codes, so it must run while _codesLock is held. With 36 symbols and 4 positions
        /// there are 1,679,616 possible codes, and a collision with any other device's code
        /// triggers a redraw.
        /// </summary>
        private string GenerateRandomCode()
        {
            string code;
            do
            {
                code = new string(
                    Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 4)
                    .Select(s => s[NextRandomIndex(s.Length)]).ToArray());
            } while (_codes.Values.Any(c => c.Code == code));

            return code;
        }

        private static int NextRandomIndex(int maxExclusive)
        {
            var bytes = new byte[4];
            // For 36 symbols, uint.MaxValue % 36 is 3, so limit is 4294967292, an exact multiple
            // of 36. Redrawing at or above it stops low indexes from coming up more often.
            var limit = uint.MaxValue - uint.MaxValue % (uint)maxExclusive;
            uint value;
            do
            {
                _randomGenerator.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);

            return (int)(value % (uint)maxExclusive);
        }

        private void RemoveOblosatedCodes()
        {
            // Keys are gathered first because removing entries while enumerating a Dictionary
            // throws.
            var toRemove = new List<string>();
            foreach (var code in _codes)
            {
                if (code.Value.ExpirationTime < DateTime.Now)
                {
                    toRemove.Add(code.Key);
                }
            }

            foreach (var code in toRemove)
            {
                _codes.Remove(code);
            }
        }
        private void FixNullCodesObject()
        {
            if (_codes == null)
            {
                _codes = new Dictionary<string, TemporarySessionData>();
            }
        }
        private class TemporarySessionData
        {
            public string Code { get; set; }
            public DateTime ExpirationTime { get; set; }
        }
    }
}

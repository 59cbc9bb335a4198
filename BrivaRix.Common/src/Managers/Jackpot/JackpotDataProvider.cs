/*
 * Keeps the last jackpot payload and answers per-machine questions from it. The static data links
 * each jackpot to its machines and pool descriptions, and the live jackpot list carries each
 * pool's status and prize. Machine queries first find the machine in the static data to get its
 * jackpot id and pool descriptions, then match those pools by pool_id against the live pools.
 * Until Initialize gets a non-null payload, the Winners, Jackpots and StaticData getters return
 * empty values instead of null. Jackpots hands out the stored array itself, so changes made to its
 * pool objects show up in later queries.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Helpers;
using System;

namespace BrivaRix.Common.Managers.Jackpot
{
    public class JackpotDataProvider
    {
        /// <summary>
        /// These three fields stay null until Initialize receives a non-null payload. Each one can
        /// also be null when the payload leaves that member out, and the getters below hide every
        /// such null.
        /// </summary>
        private JackpotWinnerDto[] _winners;
        private JackpotDto[] _jackpots;
        private JackpotStaticDataDto _staticData;

        /// <summary>
        /// Replaces all three references together. A null payload clears them so that no stale data
        /// survives, and the getters then fall back to empty values.
        /// </summary>
        public void Initialize(JackpotsDto jackpotDto)
        {
            if (jackpotDto == null)
            {
                _winners = null;
                _jackpots = null;
                _staticData = null;
                return;
            }

            _winners = jackpotDto.winners;
            _jackpots = jackpotDto.jackpots;
            _staticData = jackpotDto.static_data;
        }

        /// <summary>
        /// Builds a new empty array on each call while no winners are stored, so callers can
        /// iterate without a null check.
        /// </summary>
        public JackpotWinnerDto[] Winners
        {
            get
            {
                if (_winners == null)
                    return new JackpotWinnerDto[0];

                return _winners;
            }
        }

        /// <summary>
        /// Other methods reach live jackpot data only through this getter. When nothing is loaded
        /// they iterate an empty array, and when data is loaded they get the stored array, which
        /// JackpotTickerController changes in place.
        /// </summary>
        public JackpotDto[] Jackpots
        {
            get
            {
                if (_jackpots == null)
                    return new JackpotDto[0];

                return _jackpots;
            }
        }

        /// <summary>
        /// Each call makes a new JackpotStaticDataDto while nothing is stored, so changes to that
        /// fallback object are not kept.
        /// </summary>
        public JackpotStaticDataDto StaticData
        {
            get
            {
                if (_staticData == null)
                    return new JackpotStaticDataDto();

                return _staticData;
            }
        }

        public JackpotInfoDto[] JackpotInfo
        {
            // Goes through StaticData, so it never throws on missing static data, though
            // JackpotsInfo itself is null if the payload sends it as null.
            get { return StaticData.JackpotsInfo; }
        }

        /// <summary>
        /// Adds up the Prize of every pool entry for the machine. Closed or unmatched pools were
        /// given prize 0, so only active pools count. For example, Minor 120.5, Major closed and
        /// Grand 3000 give 3120.5, and an unknown machine gives an empty list and 0.
        /// </summary>
        public double GetPoolPrizeForMachine(int machineId)
        {
            List<JackpotPoolInfo> poolsInfo = GetJackpotPoolsByMachineId(machineId);
            if (poolsInfo == null)
                return 0;

            double totalPrize = 0;
            foreach (JackpotPoolInfo pool in poolsInfo)
            {
                totalPrize += pool.Prize;
            }

            return totalPrize;
        }

        /// <summary>
        /// Walks every static jackpot and adds each of its machines if that jackpot has at least
        /// one live pool that reads as Active. A machine listed under two active jackpots is added
        /// twice. The initial capacity is only the jackpot count, used as a starting size.
        /// </summary>
        public List<int> GetMachineIds()
        {
            List<int> machineIds = new List<int>(StaticData.JackpotsInfo.Length);
            foreach (JackpotInfoDto jackpotInfo in StaticData.JackpotsInfo)
            {
                foreach (JackpotMachineInfoDto machineInfo in jackpotInfo.MachinesInfo)
                {
                    if (IsJackpotActive(jackpotInfo.jackpot_id))
                    {
                        machineIds.Add(machineInfo.machine_id);
                    }
                }
            }

            return machineIds;
        }

        /// <summary>
        /// Picks the first eligibility screen whose inclusive level range holds the level, maps
        /// bets[0] to bets[4] onto Minor through Ultimate, and stops there. For example, a screen
        /// for levels 10 to 20 with bets [100,200,500,1000,5000] at level 15 gives Minor 100 and
        /// Ultimate 5000. The result is empty when the machine is unknown or no range matches. Each
        /// bet is cast to long, which drops any fraction.
        /// </summary>
        public Dictionary<JackpotPoolName, long> GetEligibilityBetsByMachineAndLevel(int machineId, int level)
        {
            Dictionary<JackpotPoolName, long> result = new Dictionary<JackpotPoolName, long>();
            JackpotEligibilityScreenDto[] screens = GetEligibilityScreenDto(machineId);

            foreach (JackpotEligibilityScreenDto screen in screens)
            {
                if (screen.from_level <= level && screen.to_level >= level)
                {
                    result.Add(JackpotPoolName.Ultimate, (long)screen.bets[4]);
                    result.Add(JackpotPoolName.Super, (long)screen.bets[3]);
                    result.Add(JackpotPoolName.Grand, (long)screen.bets[2]);
                    result.Add(JackpotPoolName.Major, (long)screen.bets[1]);
                    result.Add(JackpotPoolName.Minor, (long)screen.bets[0]);
                    break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Finds the live jackpot with this id and returns true as soon as one pool status reads as
        /// Active. A jackpot id missing from the live data counts as inactive.
        /// </summary>
        private bool IsJackpotActive(long jackpotId)
        {
            JackpotDto jackpotDto = Jackpots.FirstOrDefault(j => j.jackpot_id == jackpotId);
            if (jackpotDto == null)
                return false;

            foreach (JackpotPoolDto pool in jackpotDto.pools)
            {
                if (GetPoolStatus(pool.status) == PoolStatus.Active)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the screens of the first machine entry with this id, searching jackpots in
        /// static order. Callers pass a machine id here. An empty array means the machine is not
        /// listed.
        /// </summary>
        private JackpotEligibilityScreenDto[] GetEligibilityScreenDto(int gameSubTypeId)
        {
            foreach (JackpotInfoDto jackpotInfo in StaticData.JackpotsInfo)
            {
                foreach (JackpotMachineInfoDto machineInfo in jackpotInfo.MachinesInfo)
                {
                    if (machineInfo.machine_id == gameSubTypeId)
                    {
                        return machineInfo.eligibility_screens;
                    }
                }
            }
            return new JackpotEligibilityScreenDto[0];
        }

        /// <summary>
        /// Returns one entry for each static pool description of the machine's jackpot, in static
        /// order. A live pool is used only when its pool_id matches and its raw status string
        /// equals Active's FastString form. Otherwise the entry is marked Closed with prize 0, so
        /// the list length always equals the number of static pools.
        /// </summary>
        public List<JackpotPoolInfo> GetJackpotPoolsByMachineId(int machineId)
        {
            List<JackpotPoolInfo> jackpotPoolInfos = new List<JackpotPoolInfo>();

            long jackpotId = GetJackpotId(machineId);
            JackpotPoolDto[] jackpotPoolDtos = GetJackpotPoolDtoByJackpotId(jackpotId);
            // An unknown machine gets an empty pool-description array here, so the loop below adds
            // nothing and the method returns an empty list.
            JackpotPoolInfoDto[] jackpotPoolInfoForMachine = GetJackpotPoolInfoDtoForMachine(machineId);

            for (int i = 0; i < jackpotPoolInfoForMachine.Length; i++)
            {
                JackpotPoolInfoDto item = jackpotPoolInfoForMachine[i];
                JackpotPoolDto jackpotPoolDtoById = jackpotPoolDtos.FirstOrDefault(pool => pool.pool_id == item.pool_id && (FastString)pool.status == PoolStatus.Active.ToFastString());
                if (jackpotPoolDtoById != null)
                {
                    // The entry copies the pool's prize at this moment. Later ticker increments on
                    // the live pool do not change entries already built.
                    jackpotPoolInfos.Add(new JackpotPoolInfo(
                            GetJackpotPoolName(item.pool_name),
                            GetPoolStatus(jackpotPoolDtoById.status),
                            jackpotPoolDtoById.prize
                            ));
                }
                else
                {
                    jackpotPoolInfos.Add(new JackpotPoolInfo(
                            GetJackpotPoolName(item.pool_name),
                            PoolStatus.Closed,
                            0
                            ));
                }
            }
            return jackpotPoolInfos;
        }

        /// <summary>
        /// Rebuilds the whole active-machine list on every call, so the answer follows the current
        /// payload and pool statuses.
        /// </summary>
        public bool IsMachineWithJackpot(int machineId)
        {
            return GetMachineIds().Contains(machineId);
        }

        /// <summary>
        /// Matches names without regard to case through ToLower. Any other name becomes
        /// JackpotPoolName.None.
        /// </summary>
        private JackpotPoolName GetJackpotPoolName(string name)
        {
            switch (name.ToLower())
            {
                case "minor":
                    return JackpotPoolName.Minor;
                case "major":
                    return JackpotPoolName.Major;
                case "grand":
                    return JackpotPoolName.Grand;
                case "super":
                    return JackpotPoolName.Super;
                case "ultimate":
                    return JackpotPoolName.Ultimate;
            }
            return JackpotPoolName.None;
        }
        /// <summary>
        /// Matches statuses without regard to case. Every value other than ACTIVE, known or not, is
        /// treated as Closed.
        /// </summary>
        private PoolStatus GetPoolStatus(string status)
        {
            switch (status.ToUpper())
            {
                case "ACTIVE":
                    return PoolStatus.Active;
                case "CLOSED":
                    return PoolStatus.Closed;
            }

            return PoolStatus.Closed;
        }

        /// <summary>
        /// Returns the pool descriptions of the first static jackpot that lists the machine.
        /// Machine ids are not checked for duplicates across jackpots.
        /// </summary>
        private JackpotPoolInfoDto[] GetJackpotPoolInfoDtoForMachine(int gameSubTypeId)
        {
            foreach (JackpotInfoDto item in StaticData.JackpotsInfo)
            {
                JackpotMachineInfoDto machineInfo = item.MachinesInfo.FirstOrDefault(info => info.machine_id == gameSubTypeId);
                if (machineInfo != null)
                    return item.PoolsInfo;
            }
            return new JackpotPoolInfoDto[0];
        }

        /// <summary>
        /// Looks up the live jackpot with this id. The 0 that GetJackpotId returns for an unknown
        /// machine finds nothing, unless a live jackpot actually uses id 0.
        /// </summary>
        private JackpotPoolDto[] GetJackpotPoolDtoByJackpotId(long jackpotId)
        {
            foreach (JackpotDto jackpot in Jackpots)
            {
                if (jackpot.jackpot_id == jackpotId)
                    return jackpot.pools;
            }
            return new JackpotPoolDto[0];
        }

        /// <summary>
        /// Returns 0 as the "not found" value when no static jackpot lists the machine.
        /// </summary>
        private long GetJackpotId(int machineId)
        {
            foreach (JackpotInfoDto jackpotInfo in StaticData.JackpotsInfo)
            {
                JackpotMachineInfoDto machineInfo = jackpotInfo.MachinesInfo.Where(mInfo => mInfo.machine_id == machineId).FirstOrDefault();
                if (machineInfo != null)
                    return jackpotInfo.jackpot_id;
            }
            return 0;
        }
    }

    /// <summary>
    /// Read-only snapshot of one pool for a machine: its parsed name, its status and its prize when
    /// built.
    /// </summary>
    public class JackpotPoolInfo
    {
        public JackpotPoolName Name { get; private set; }
        public PoolStatus Status { get; private set; }
        public double Prize { get; private set; }

        public JackpotPoolInfo(JackpotPoolName name, PoolStatus status, double prize)
        {
            Name = name;
            Status = status;
            Prize = prize;
        }
    }
}

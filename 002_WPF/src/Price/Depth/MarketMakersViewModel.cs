/*
 * Merges the market maker rows of depth messages into a grid split into a left and a right side.
 * MarketMakersModelConverter reads each SDO row into a MarketMakersRow keyed by market maker code.
 * OnData passes that model to Update, which merges it into ObservableGridCollection. Each grid
 * entry carries its row and a Group side, and Group1Brokers and Group2Brokers mirror which codes
 * sit Left and Right. Update and the two Move helpers shift codes between the sets so the left
 * count stays equal to the right count or one above it, and OnClear empties the grid and both sets
 * together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Common;

namespace WPF.Price.Depth
{
    /// <summary>
    /// Holds one message's rows keyed by code; the sorted dictionary enumerates codes in the key
    /// comparer's order.
    /// </summary>
    public class MarketMakersModel
    {
        public SortedDictionary<string, MarketMakersRow> Value
        {
            get
            {
                return _value;
            }
        }

        readonly SortedDictionary<string, MarketMakersRow> _value = new SortedDictionary<string, MarketMakersRow>();
    }

    public static class MarketMakersModelConverter
    {
        /// <summary>
        /// Row count is taken from the BrokerNumber field. When two rows share a code, the later
        /// row replaces the earlier, because the indexer assigns rather than adds.
        /// </summary>
        public static MarketMakersModel GetFromSdo(SDO sdo)
        {
            var model = new MarketMakersModel();
            for (var i = 0; sdo.GetRowCount(SdoField.BrokerNumber) > i; i++)
            {
                var sdoRow = new MarketMakersRow();
                sdo.ReflectTo(sdoRow, i);
                var name = sdo.Query<String>(SdoField.MarketMakerCode, i, "");
                model.Value[name] = sdoRow;
            }
            return model;
        }
    }

    public class MarketMakersViewModel : ViewModelBase
    {
        int _MyBrokerNumber;
        string _MyBrokerName = "";
        /// <summary>
        /// Codes on the Left side. Being sorted, First and Last give the lowest and highest code,
        /// which the Move helpers rely on.
        /// </summary>
        readonly SortedSet<String> Group1Brokers = new SortedSet<String>();
        readonly SortedSet<String> Group2Brokers = new SortedSet<String>();

        /// <summary>
        /// An entry is removed and appended again whenever it changes, so grid order follows update
        /// order, not code order.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, Tuple<MarketMakersRow, Group>>> ObservableGridCollection { get; } = new ObservableCollection<KeyValuePair<string, Tuple<MarketMakersRow, Group>>>();

        public MarketMakersViewModel() { }

        public string MyBrokerName
        {
            get
            {
                return _MyBrokerName;
            }
            set
            {
                SetField(ref _MyBrokerName, value, "MyBrokerName");
            }
        }

        public int MyBrokerNumber
        {
            get
            {
                return _MyBrokerNumber;
            }
            set
            {
                SetField(ref _MyBrokerNumber, value, "MyBrokerNumber");
            }
        }

        /// <summary>
        /// A null message, another topic or an unknown command returns false and leaves all state
        /// unchanged.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            if (sdo == null)
            {
                return false;
            }

            if (sdo.Topic != SdoTopic.Depth) //Depth topic
            {
                return false;
            }

            var cmd = sdo.Query<String>(SdoField.Command, 0, "");
            if (cmd == "SetMarketMakersData")
            {
                this.Update(MarketMakersModelConverter.GetFromSdo(sdo));
                return true;
            }
            if (cmd == "SetMarketMakerViewHiliteBroker")
            {
                this.MyBrokerName = sdo.Query<string>(SdoField.BrokerName, 0, "");
                this.MyBrokerNumber = sdo.Query<int>(SdoField.BrokerNumber, 0, 0);
                return true;
            }

            return false;
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnClear)]
        public bool OnClear()
        {
            ObservableGridCollection.Clear();
            Group1Brokers.Clear();
            Group2Brokers.Clear();
            return true;
        }

        /// <summary>
        /// Moves the lowest right-side code to the left in both grid and sets. Single throws unless
        /// the grid holds exactly one entry for that code. When the grid is empty, only the sets
        /// change.
        /// </summary>
        void MoveFirstBrokerFromRightToLeft()
        {
            if (!Group2Brokers.Any())
            {
                return;
            }

            if (ObservableGridCollection.Any())
            {
                var pairToMove = ObservableGridCollection.Single(x => x.Key == Group2Brokers.First());
                var valueToMove = pairToMove.Value.Item1;
                ObservableGridCollection.Remove(pairToMove);
                ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(Group2Brokers.First(), new Tuple<MarketMakersRow, Group>(valueToMove, Group.Left)));
            }
            Group1Brokers.Add(Group2Brokers.First());
            Group2Brokers.Remove(Group2Brokers.First());
        }

        /// <summary>
        /// Mirror of MoveFirstBrokerFromRightToLeft: the highest left-side code moves right.
        /// </summary>
        void MoveLastBrokerFromLeftToRight()
        {
            if (!Group1Brokers.Any())
            {
                return;
            }

            if (ObservableGridCollection.Any())
            {
                var pairToMove = ObservableGridCollection.Single(x => x.Key == Group1Brokers.Last());
                var valueToMove = pairToMove.Value.Item1;
                ObservableGridCollection.Remove(pairToMove);
                ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(Group1Brokers.Last(), new Tuple<MarketMakersRow, Group>(valueToMove, Group.Right)));
            }
            Group2Brokers.Add(Group1Brokers.Last());
            Group1Brokers.Remove(Group1Brokers.Last());
        }

        /// <summary>
        /// Update is a merge, not a replace: codes absent from the model keep their rows. An
        /// existing code is taken out, then either dropped or appended again with the new row on
        /// its old side. A new code goes through the insertion branches, even when both of its
        /// volumes are zero.
        /// </summary>
        public void Update(MarketMakersModel model)
        {
            // Reset for every row: false for a code already in the grid, true for a new one, so
            // only new codes reach the insertion branches.
            var replaceFlag = true;
            foreach (var row in model.Value)
            {
                var existingRow = ObservableGridCollection.Where(x => x.Key == row.Key);

                // An existing market maker whose ask and bid volumes are both zero is removed.
                var leftTheGame = row.Value.AskVolume == 0 && row.Value.BidVolume == 0;
                if (existingRow.Any())
                {
                    replaceFlag = false;
                    var side = existingRow.First().Value.Item2;
                    ObservableGridCollection.Remove(existingRow.First()); //removeRow
                    if (leftTheGame)
                    {
                        if (side == Group.Left)
                        {
                            Group1Brokers.Remove(row.Key);

                            // Example: left {A, B}, right {C, D}. Removing A leaves 1 against 2,
                            // so C moves left, giving {B, C} and {D}.
                            if (Group1Brokers.Count < Group2Brokers.Count)
                            {
                                MoveFirstBrokerFromRightToLeft();
                            }
                        }
                        else
                        {
                            Group2Brokers.Remove(row.Key);

                            // Example: left {A, B}, right {C}. Removing C leaves 2 against 0, so B
                            // moves right.
                            if (Group1Brokers.Count > Group2Brokers.Count + 1)
                            {
                                MoveLastBrokerFromLeftToRight();
                            }
                        }
                        continue;
                    }
                    ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(row.Key, new Tuple<MarketMakersRow, Group>(row.Value, side))); //insertRow
                }
                else
                {
                    replaceFlag = true;
                }

                if (replaceFlag)
                {
                    if (!Group1Brokers.Any() && !Group2Brokers.Any())
                    {
                        Group1Brokers.Add(row.Key);
                        ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(row.Key, new Tuple<MarketMakersRow, Group>(row.Value, Group.Left)));
                    }
                    //when group1 isn't empty but group2 is, we need to check group1's "first" and see if it is already equal to their string.
                    //if it's already equal, we are handling an UPDATE; else, we are handling an INSERT into group2
                    else if (!Group2Brokers.Any())
                    {
                        // Example: left {A}, right empty, new code B. B differs from A, so it
                        // becomes the first right-side code.
                        if (Group1Brokers.Any() && Group1Brokers.First().CompareTo(row.Key) != 0)
                        {
                            Group2Brokers.Add(row.Key);
                            ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(row.Key, new Tuple<MarketMakersRow, Group>(row.Value, Group.Right)));
                        }
                        else
                        {
                            // The code equals the left's first code. It stays left, and the left's
                            // last code moves into the right set only; that code's grid entry
                            // keeps its old side.
                            Group1Brokers.Add(row.Key);
                            Group2Brokers.Add(Group1Brokers.Last());
                            Group1Brokers.Remove(Group1Brokers.Last());
                            ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(row.Key, new Tuple<MarketMakersRow, Group>(row.Value, Group.Left)));
                        }
                    }
                    else //both groups must be non-empty
                    {
                        // Example: left {A}, right {B}, new C. The counts are equal, so B moves
                        // left, then C joins the right, giving {A, B} and {C}. A further D simply
                        // joins the right, giving two each. A new code goes right whatever its
                        // sort position.
                        if (Group1Brokers.Any() && Group1Brokers.Last().CompareTo(row.Key) != 0)
                        {
                            if (Group1Brokers.Count <= Group2Brokers.Count)
                            {
                                MoveFirstBrokerFromRightToLeft();
                            }
                            Group2Brokers.Add(row.Key);
                            ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(row.Key, new Tuple<MarketMakersRow, Group>(row.Value, Group.Right)));
                        }
                        else
                        {
                            // The code equals the left's last code. If the left already leads, its
                            // last code moves right first, then the code is placed left.
                            if (Group1Brokers.Count > Group2Brokers.Count)
                            {
                                MoveLastBrokerFromLeftToRight();
                            }
                            Group1Brokers.Add(row.Key);
                            ObservableGridCollection.Add(new KeyValuePair<string, Tuple<MarketMakersRow, Group>>(row.Key, new Tuple<MarketMakersRow, Group>(row.Value, Group.Left)));
                        }
                    }
                }
            }
        }
    }
}

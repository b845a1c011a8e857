/*
 * Holds five integer values, FloorState1 through FloorState5, and raises PropertyChanged whenever
 * one of them actually changes, so observers such as data bindings can refresh. ChangeText exposes
 * one static instance, so code that goes through it reads and writes the same values and reaches
 * the same subscribers.
 */
using System.ComponentModel;

namespace SPAD433ABox
{
    public class ToiletModelState : INotifyPropertyChanged
    {

        #region  State
        private int floorState5;
        public int FloorState5
        {
            get
            {
                return this.floorState5;
            }

            set
            {
                // Writing the value it already holds raises no event, which keeps handlers from
                // running on no-op assignments; the other four setters follow the same pattern.
                if (this.floorState5 != value)
                {
                    this.floorState5 = value;
                    // The name passed must match the property name exactly, or listeners filtering
                    // on it will not refresh.
                    this.OnPropertyChanged("FloorState5");
                }             
            }
        }

        private int floorState3;
        public int FloorState3
        {
            get
            {
                return this.floorState3;
            }

            set
            {
                if (this.floorState3 != value)
                {
                    this.floorState3 = value;
                    this.OnPropertyChanged("FloorState3");
                }
            }
        }

        private int floorState4;
        public int FloorState4
        {
            get
            {
                return this.floorState4;
            }

            set
            {
                if (this.floorState4 != value)
                {
                    this.floorState4 = value;
                    this.OnPropertyChanged("FloorState4");
                }
            }
        }

        private int floorState2;
        public int FloorState2
        {
            get
            {
                return this.floorState2;
            }

            set
            {
                if (this.floorState2 != value)
                {
                    this.floorState2 = value;
                    this.OnPropertyChanged("FloorState2");
                }
            }
        }

        private int floorState1;
        public int FloorState1
        {
            get
            {
                return this.floorState1;
            }

            set
            {
                if (this.floorState1 != value)
                {
                    this.floorState1 = value;
                    this.OnPropertyChanged("FloorState1");
                }
            }
        }


        #endregion


        #region  Notify
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and invoking it would throw
            // NullReferenceException.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

    }


    public class ChangeText
    {
        public ChangeText() { }
        /// <summary>
        /// Created when ChangeText is first used; replacing it later leaves existing subscribers
        /// attached to the old instance.
        /// </summary>
        public static ToiletModelState tmstatelist = new ToiletModelState();

    }
}

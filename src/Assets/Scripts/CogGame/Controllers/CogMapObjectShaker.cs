    /*
     * Shakes a map object by moving its X and Y offsets back and forth. Shake starts three tweens
     * that change the move speeds and the bound over time. Each Update moves the offsets by the
     * speed times a random factor from 0.75 to 0.99 and reverses direction once an offset passes
     * the bound. Shake must run before the first Update, which uses _mapObject. When the shake
     * ends, the offsets return to zero and this component's GameObject is destroyed.
     */
    using UnityEngine;

    public class CogMapObjectShaker : CogMonoBehaviour {

        private CogMapObject _mapObject;

        private float _currentShakeAmount;
        private float _currentXShakeSpeed;
        private float _currentYShakeSpeed;

        private bool _left;
        private bool _up;

        public void Shake(CogMapObject mapObject, float totalDuration, float delay, 
            float startingShakeAmount, float endingShakeAmount, float startingXShakeSpeed, float endingXShakeSpeed,
            float startingYShakeSpeed, float endingYShakeSpeed) {
            _mapObject = mapObject;

            StartCoroutine(CogUtil.TweenFloat(SetXShakeSpeed, startingXShakeSpeed, endingXShakeSpeed, totalDuration, delay));
            StartCoroutine(CogUtil.TweenFloat(SetYShakeSpeed, startingYShakeSpeed, endingYShakeSpeed, totalDuration, delay));
            StartCoroutine(CogUtil.TweenFloat(SetShakeAmount, startingShakeAmount, endingShakeAmount, totalDuration, delay));

            // Fires 0.1 seconds after the tweens finish, so their last values are applied before
            // the offsets are reset.
            Invoke("RemoveShake", totalDuration + delay + 0.1f);
        }

        protected override void Update() {
            base.Update();

            // Range(75, 100) on integers returns 75 to 99, so the factor is 0.75 to 0.99. The
            // speeds stay 0 until the tweens first set them.
            float rand = (float)UnityEngine.Random.Range(75, 100)/100.0f;
            _mapObject.XOffset += (_left ? -1 : 1) * _currentXShakeSpeed * rand;
            // Example: with a bound of 5, speed 2 and an offset of 4.5, the step is about +1.5 to
            // +2. The offset passes 5, so the next frame moves left.
            if (Mathf.Abs(_mapObject.XOffset) > _currentShakeAmount) {
                _left = !_left;
            }

            rand = (float)UnityEngine.Random.Range(75, 100) / 100.0f;
            _mapObject.YOffset += (_up ? -1 : 1) * _currentYShakeSpeed * rand;
            if (Mathf.Abs(_mapObject.YOffset) > _currentShakeAmount) {
                _up = !_up;
            }
        }

        private void SetXShakeSpeed(float newValue) {
            _currentXShakeSpeed = newValue;
        }

        private void SetYShakeSpeed(float newValue) {
            _currentYShakeSpeed = newValue;
        }

        private void SetShakeAmount(float newValue) {
            _currentShakeAmount = newValue;
        }

        private void RemoveShake() {
            _mapObject.XOffset = 0;
            _mapObject.YOffset = 0;

            // Destroys the GameObject that hosts this component, not the map object.
            Destroy(gameObject);
        }
    }
